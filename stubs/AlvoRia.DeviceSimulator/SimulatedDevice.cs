// Device stand-in: one fire/alarm device (BLE or USB) as the app sees it: its advertisement, its
// link and its answers to the frames the app sends. No real device can be had here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvoRia.DeviceSimulator
{
    /// <summary>
    /// Command sets, named after the product classes that use them: SL6 (SL6, SL6 Plus, GL6), MX
    /// (MX2, SL1, SL2, MX3, MX3 Plus), S3000, FDT (FDT4/5/7 and their Octans), FD1600, IPS.
    /// </summary>
    public enum DeviceFamily
    {
        SL6,
        MX,
        S3000,
        FDT,
        FD1600,
        IPS
    }

    /// <summary>
    /// One advertisement data structure. Type is the BLE AD type: 0x07 complete list of 128-bit
    /// UUIDs, 0x09 complete local name, 0xFF manufacturer specific data (Plugin.BLE's
    /// AdvertisementRecordType uses the same numbers).
    /// </summary>
    public class AdvertisementRecord
    {
        public int Type { get; }
        public byte[] Data { get; }

        public AdvertisementRecord(int type, byte[] data)
        {
            Type = type;
            Data = data;
        }
    }

    public partial class SimulatedDevice
    {
        /// <summary>The vendor id the app's USB adapter looks for.</summary>
        public const int UsbVendorId = 10064;

        /// <summary>Bulk endpoint packet size; every USB answer fits in one packet.</summary>
        public const int UsbMaxPacketSize = 64;

        private readonly object sync = new object();
        private readonly SlFrame.Decoder slDecoder = new SlFrame.Decoder();
        private readonly BootloaderFrame.Decoder bootloaderDecoder = new BootloaderFrame.Decoder();
        private byte[] manufacturerData;

        public string Name { get; }
        /// <summary>Plugin.BLE's form of a device id on Android: zeros, then the MAC address.</summary>
        public Guid Id { get; }
        public byte[] MacAddress { get; }
        public int ProductId { get; }
        public DeviceFamily Family { get; }
        public string Serial { get; }
        /// <summary>The running firmware's version; a written image that carries another one replaces it.</summary>
        public Version FirmwareVersion { get; private set; }
        public int HardwareVersion { get; }
        public int Rssi { get; }
        public bool IsUsb { get; }
        public bool SupportsBleBootloader { get; }
        public string Password { get; }

        /// <summary>The UART service the app uses for this device; null for a USB device.</summary>
        public BleService BleService { get; }

        /// <summary>Current manufacturer data; the V3 in-bootloader flag follows IsInBootloader.</summary>
        public byte[] ManufacturerData => ManufacturerDataLayout.WithBootloaderFlag(manufacturerData, IsInBootloader);

        public IReadOnlyList<AdvertisementRecord> AdvertisementRecords
        {
            get
            {
                var records = new List<AdvertisementRecord>
                {
                    new AdvertisementRecord(0x09, System.Text.Encoding.UTF8.GetBytes(Name)),
                    new AdvertisementRecord(0xFF, ManufacturerData)
                };
                if (BleService != null)
                {
                    records.Add(new AdvertisementRecord(0x07, BleService.AdvertBytes(BleService.Service)));
                }
                return records;
            }
        }

        public int UsbProductId => ProductId;
        /// <summary>The app's USB adapter takes a product name containing "bootloader" as bootloader mode.</summary>
        public string UsbProductName => IsInBootloader ? Name + " Bootloader" : Name;
        public string UsbManufacturerName => "ValviMex";

        public bool IsConnected { get; private set; }
        public bool IsInBootloader { get; private set; }

        /// <summary>
        /// Raised when the device restarts into or out of its bootloader (BLE 0xF3, bootloader
        /// reboot, USB 0x71/0x73/0x06). A real device drops its link then: a USB device detaches and
        /// attaches again (with the new UsbProductName), a BLE device disconnects and advertises the
        /// new flag. Raised on the caller's thread before Receive returns.
        /// </summary>
        public event EventHandler Restarted;

        internal SimulatedDevice(DeviceSpec spec)
        {
            Name = spec.Name;
            ProductId = spec.ProductId;
            Family = spec.Family;
            Serial = spec.Serial;
            FirmwareVersion = spec.Firmware;
            HardwareVersion = spec.Hardware;
            Rssi = spec.Rssi;
            IsUsb = spec.IsUsb;
            SupportsBleBootloader = spec.BleBootloader;
            Password = spec.Password ?? "";
            IsInBootloader = spec.InBootloader;
            MacAddress = spec.Mac ?? new byte[] { 0xC0, 0x5E, (byte)ProductId }.Concat(ManufacturerDataLayout.SerialBytes(Serial)).ToArray();
            Id = new Guid("00000000-0000-0000-0000-" + BitConverter.ToString(MacAddress).Replace("-", ""));
            manufacturerData = spec.ManufacturerData ?? DeviceSimulator.Advert(spec);
            // The app takes vendor id 59910 to mean NUS; V1 data (7 bytes) has no vendor id.
            int vendorId = manufacturerData.Length == 7 || manufacturerData.Length < 2 ? 0 : manufacturerData[0] << 8 | manufacturerData[1];
            BleService = IsUsb ? null : vendorId == 59910 ? BleService.Nus : BleService.ValviMexV1;
            LearnFloors = spec.LearnFloors;
            blType = spec.BootloaderType;
            blVersion = spec.BootloaderVersion;
            blModel = spec.BootloaderModel;
            seedParameters = spec.Parameters;
            seedCanParameters = spec.CanParameters;
            status = spec.Status ?? DefaultStatus();
            FactoryReset();
        }

        public void Connect()
        {
            lock (sync)
            {
                slDecoder.Reset();
                bootloaderDecoder.Reset();
                IsConnected = true;
            }
        }

        public void Disconnect()
        {
            lock (sync)
            {
                IsConnected = false;
                slDecoder.Reset();
                bootloaderDecoder.Reset();
            }
        }

        /// <summary>
        /// Takes what the app wrote: over BLE one write to the Tx characteristic (frames may come in
        /// any chunks, the device gathers them); over USB one bulk OUT transfer. Returns the
        /// answers: over BLE each entry is one notification value for the Rx characteristic, over
        /// USB each entry is the data of one bulk IN packet for the app's next Read. Nothing comes
        /// back while disconnected or for a frame the device does not answer.
        /// </summary>
        public byte[][] Receive(byte[] data)
        {
            var answers = new List<byte[]>();
            bool restarted;
            lock (sync)
            {
                restartPending = false;
                if (!IsConnected || data == null || data.Length == 0)
                {
                    return new byte[0][];
                }
                if (IsUsb)
                {
                    var answer = AnswerUsb(data[0], data.Skip(1).ToArray());
                    if (answer != null)
                    {
                        answers.Add(answer);
                    }
                }
                else if (IsInBootloader)
                {
                    foreach (var frame in bootloaderDecoder.Add(data))
                    {
                        answers.AddRange(AnswerBootloader(frame.Cmd, frame.Data, frame.CrcOk));
                    }
                }
                else
                {
                    foreach (var frame in slDecoder.Add(data))
                    {
                        answers.AddRange(AnswerSl(frame.Cmd, frame.Data));
                    }
                }
                restarted = restartPending;
            }
            if (restarted)
            {
                Restarted?.Invoke(this, EventArgs.Empty);
            }
            return answers.ToArray();
        }

        private void Restart(bool toBootloader)
        {
            IsInBootloader = toBootloader;
            slDecoder.Reset();
            bootloaderDecoder.Reset();
            restartPending = true;
        }

        public override string ToString() => $"{Name} (product {ProductId}, serial {Serial}, {(IsUsb ? "USB" : "BLE")})";
    }
}
