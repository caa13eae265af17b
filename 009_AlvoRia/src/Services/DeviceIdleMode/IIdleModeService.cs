/*
 * Declares an awaitable wait until the device is idle, and whether the device supports it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceIdleMode
{
    public interface IIdleModeService
    {
        Task WaitTillIdle(CancellationToken token = default);
        bool IsSupportedByDevice { get; }
    }
}
