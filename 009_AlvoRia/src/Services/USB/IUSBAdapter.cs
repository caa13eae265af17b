/*
 * Declares a USB adapter that reads and writes SerialDataCommand values and reports whether it is
 * in the bootloader and whether a firmware update is available. It raises events for device
 * updates, incoming protocol messages and unplugging.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Services.DeviceFirmware.USBDevice;
using AlvoRia.Services.ComInterfaces;
using System;

namespace AlvoRia.Services.USB
{
    public interface IUSBAdapter
    {
        event EventHandler<USBFWUArgs> USBDeviceEvent;
        event EventHandler<USBProtocolMessage> USBDataEvent;
        event EventHandler OnUSBUnplugged;
        byte[] Read(SerialDataCommand command);
        bool Write(SerialDataCommand command);
        void Initialize();
        void Disconnect();
        bool IsInBootloader { get; }
        bool IsUSBFirmwareUpdateAvailable { get; }
    }
}
