using System;
using System.Threading;
using System.Threading.Tasks;
using AlvoRia.ComInterfaces;
using AlvoRia.Services.DeviceFirmware.USBDevice;

namespace AlvoRia.Services.USB
{
    /// <summary>
    /// Adds reading a block of the device's answer to IUSBCom.
    /// </summary>
    public partial interface IUSBCom : IComIf
    {
        Task<byte[]> Read(int blockSize, CancellationToken cancellationToken);
    }
}
