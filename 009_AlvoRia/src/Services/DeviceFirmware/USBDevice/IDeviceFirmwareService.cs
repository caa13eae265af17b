/*
 * Declares loading a firmware binary from a file path over USB or BLE and reading USB device info.
 * The BLE load is asynchronous and cancellable, and USB events carry USBFWUArgs.
 */
using AlvoRia.Models.Products;
using System;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceFirmware.USBDevice
{
    public interface IDeviceFirmwareService
    {
        event EventHandler<USBFWUArgs> DeviceUSBFWUEvent;
        void LoadBinaryUSB(string filePath);
        Task<USBInfo> GetDeviceInfoUSB();
        Task LoadBinaryBLE(string filePath, System.Threading.CancellationToken token);
        USBInfo USBInfo { get; }
    }
}
