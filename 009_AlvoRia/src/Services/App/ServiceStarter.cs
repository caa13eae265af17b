using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.KeepAlivePoll;
using AlvoRia.Services.Navigation;
using ValviMex.CloudConnectivity.Abstract;

namespace AlvoRia.Services.App
{
    public interface IServiceStarter
    {
        void StartServices();
    }

    /// <summary>
    /// Starts the app's long-running services once: navigation, keep-alive, the cloud
    /// connectivity monitor and the upload of queued device changes.
    /// </summary>
    public class ServiceStarter : IServiceStarter
    {
        private readonly INavigationManagerHelper navigationManagerHelper;
        private readonly IKeepAlivePollService keepAlivePollService;
        private readonly ICloudConnectivity cloudConnectivity;
        private readonly IChangeLogFileSystemCache changeLogFileSystemCache;
        private bool started;

        public ServiceStarter(INavigationManagerHelper navigationManagerHelper, IKeepAlivePollService keepAlivePollService, ICloudConnectivity cloudConnectivity, IChangeLogFileSystemCache changeLogFileSystemCache)
        {
            this.changeLogFileSystemCache = changeLogFileSystemCache;
            this.navigationManagerHelper = navigationManagerHelper;
            this.keepAlivePollService = keepAlivePollService;
            this.cloudConnectivity = cloudConnectivity;
        }

        public void StartServices()
        {
            if (started)
            {
                return;
            }

            started = true;
            navigationManagerHelper.Initialize();
            keepAlivePollService.Start();
            cloudConnectivity.StartMonitoring();
            changeLogFileSystemCache.Initialize();
        }
    }
}
