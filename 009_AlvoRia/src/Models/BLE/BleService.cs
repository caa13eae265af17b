using System;
using System.Linq;

namespace AlvoRia.Models.BLE
{
    /// <summary>
    /// A 128-bit BLE UUID in its text form.
    /// </summary>
    public struct BleUuid
    {
        public string UUID { get; }

        public BleUuid(string uuid)
        {
            UUID = uuid;
        }

        /// <summary>
        /// Compares with the UUID as an advertisement carries it: 16 bytes, least significant
        /// first.
        /// </summary>
        public bool Equals(byte[] advertised)
        {
            var hex = Guid.Parse(UUID).ToString("N");
            var bytes = Enumerable.Range(0, 16).Select(i => Convert.ToByte(hex.Substring(30 - 2 * i, 2), 16));
            return advertised != null && bytes.SequenceEqual(advertised);
        }
    }

    /// <summary>
    /// The GATT service a device talks through: the app writes to Tx and is notified on Rx.
    /// </summary>
    public struct BleService
    {
        public BleUuid Service { get; }
        public BleUuid Tx { get; }
        public BleUuid Rx { get; }
        public int MTUSize { get; }
        public bool ManualRxNotify { get; }

        public BleService(string service, string tx, string rx, int mtuSize, bool manualRxNotify)
        {
            Service = new BleUuid(service);
            Tx = new BleUuid(tx);
            Rx = new BleUuid(rx);
            MTUSize = mtuSize;
            ManualRxNotify = manualRxNotify;
        }

        /// <summary>
        /// No service: demo and USB devices.
        /// </summary>
        public static BleService Empty => default;
    }

    public static class BleConstants
    {
        public static readonly BleService NUSBleService = new BleService(
            "6e400001-b5a3-f393-e0a9-e50e24dcca9e", "6e400002-b5a3-f393-e0a9-e50e24dcca9e", "6e400003-b5a3-f393-e0a9-e50e24dcca9e", 20, false);

        public static readonly BleService ValviMexV1BleService = new BleService(
            "9d2a0001-7b3c-4e59-a1f0-5c6d7e8f9a0b", "9d2a0002-7b3c-4e59-a1f0-5c6d7e8f9a0b", "9d2a0003-7b3c-4e59-a1f0-5c6d7e8f9a0b", 20, false);
    }

    /// <summary>
    /// A device seen in a scan: its advertisement and the service it was matched to.
    /// </summary>
    public class BleDeviceInfo
    {
        public BleService BleService { get; set; }
        public ManufacturerData ManufacturerData { get; set; }
        public Plugin.BLE.Abstractions.Contracts.IDevice LeDevice { get; set; }
        public int Rssi { get; set; }
    }
}
