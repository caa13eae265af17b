/*
 * Declares reading the sound index version from the device, loading an IdxFile asynchronously and
 * playing one File entry. The version and the loaded index are exposed as read-only properties.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ValviMex.IndexFilePicker.Models.Serializables;

namespace AlvoRia.Services.DeviceSoundIndexFileSystem
{
    public interface IDeviceSoundIndexService
    {
        Version SoundIndexVersion { get; }
        IdxFile IdxFile { get; }
        Task ReadSoundIndexVersionFromDevice(CancellationToken token);
        Task LoadIdxFileAsync();
        Task PlaySound(File file, CancellationToken token);
    }
}
