using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services
{
    public interface ISystemFeatureMonitorService
    {
        SystemFeatureMonitor.SystemFeatureState LocationWhenInUseState { get; }

        Task<bool> CheckAllFeatures(CancellationToken cancellationToken);
    }
}
