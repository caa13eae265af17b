using System;
using System.Threading;
using System.Threading.Tasks;
using AlvoRia.ComInterfaces;
using AlvoRia.Services.DeviceFirmware.USBDevice;

namespace AlvoRia.Services.USB
{
    /// <summary>
    /// Adds USB-specific events and state to IComIf.
    /// </summary>
    public interface IUSBCom : IComIf
    {
        event EventHandler<USBFWUArgs> USBDeviceEvent;
        Task<byte[]> Read(int blockSize, CancellationToken cancellationToken);
        event EventHandler OnUSBUnplugged;
        bool IsInBootloader { get; }
        bool IsUSBFirmwareUpdateAvailable { get; }

        /// <summary>
        /// An int, the same type GetDeviceProductInfoForId takes.
        /// </summary>
        int ProductId { get; }
    }
}
