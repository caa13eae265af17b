using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlvoRia.Models.DeviceFirmware;

namespace AlvoRia.Services.DeviceFirmware.Api
{
    public interface IDeviceFirmwareApi
    {
        Task<List<DeviceFirmwareItem>> GetDeviceFirmware(string deviceName, int blType);

        Task<byte[]?> DownloadDeviceFirmware(string url, Action<int> progress);
    }
}
