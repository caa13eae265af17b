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
    /// Starts the app's long-running services once: navigation, keep-alive and the cloud
    /// connectivity monitor.
    /// </summary>
    public class ServiceStarter : IServiceStarter
    {
        private readonly INavigationManagerHelper navigationManagerHelper;
        private readonly IKeepAlivePollService keepAlivePollService;
        private readonly ICloudConnectivity cloudConnectivity;
        private bool started;

        public ServiceStarter(INavigationManagerHelper navigationManagerHelper, IKeepAlivePollService keepAlivePollService, ICloudConnectivity cloudConnectivity)
        {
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
        }
    }
}
