/*
 * Exposes the current NetworkAccess level and methods to start and stop monitoring it.
 */
namespace ValviMex.CloudConnectivity.Abstract
{
    public interface ICloudConnectivity
    {
        NetworkAccess NetworkAccess { get; }

        void StartMonitoring();

        void StopMonitoring();
    }
}
