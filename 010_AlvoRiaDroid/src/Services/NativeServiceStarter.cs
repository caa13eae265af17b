/*
 * Starts the platform services that shared code depends on; here that means initializing the cloud
 * sync monitor so it begins listening for sync and connectivity messages.
 */
using ValviMex.Logging.AppCenter;
using ValviMex.Logging.NativeDebug;
using AlvoRia.Services.App;
using AlvoRia.Services.DeviceConfiguration;

namespace AlvoRia.Droid.Services;

[DependencyRegistration(typeof(INativeServiceStarter), DependencyRegistrationMethod.Transient)]
public class NativeServiceStarter : INativeServiceStarter
{
    IApp                app;
    ICloudSyncMonitor   cloudSyncMonitor;

    public
        NativeServiceStarter(IApp app, ICloudSyncMonitor cloudSyncMonitor)
    {
        this.app                = app;
        this.cloudSyncMonitor   = cloudSyncMonitor;
    }

    #region Methods
    public void StartServices()
    {
        cloudSyncMonitor.Initialize();
    }
    #endregion
}
