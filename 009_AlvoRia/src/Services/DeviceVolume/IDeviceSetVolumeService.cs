/*
 * Declares a volume service that exposes the minimum, maximum and current volume and a text key.
 * Initialize, set and stop are asynchronous, and setting takes a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceVolume
{
    public interface IDeviceSetVolumeService
    {
        int MinVolume { get; }
        int MaxVolume { get; }
        int Volume { get; }
        string TextKey { get; }
        Task InitializeAsync();
        Task SetVolumeAsync(int volume, CancellationToken cancellationToken);
        Task StopServiceAsync();
    }
}
