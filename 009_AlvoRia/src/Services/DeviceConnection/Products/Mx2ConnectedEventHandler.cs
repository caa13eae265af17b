/*
 * Declares the MX2 connection steps. Configuration initialization comes first, then the steps the
 * base class adds, then initialization of the diagnostics handler and of the alarm simulator.
 * Because the diagnostics and alarm steps are added after the base call, they are registered
 * behind everything the base declares.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Services.AlarmSimulator;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceDiagnostics;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;

namespace AlvoRia.Services.DeviceConnection.Products
{
    /// <summary>
    /// Handles connection with MX2 device
    /// </summary>
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(AlvoRia.Products.MX2))]
    public class Mx2ConnectedEventHandler : ConnectionTaskHandler
    {
        private IDeviceConfigurationService configurationService;
        private IAlarmSimulatorService alarmSimulatorService;
        private IDeviceDiagnosticsHandler deviceDiagnosticsHandler;

        /// <summary>
        /// Constructor for <see cref="Mx2ConnectedEventHandler"/>
        /// </summary>
        public Mx2ConnectedEventHandler(AlvoRia.ComInterfaces.IComIf comIf, IDeviceConfigurationService configurationService,
            IAlarmSimulatorService alarmSimulatorService, IConfigModeService modeHandler, IProduct device,
            ISettingsService settingsService, IEConnectMobileClientApi eConnectApi, ILogger logger,
            IDeviceDiagnosticsHandler deviceDiagnosticsHandler, AlvoRia.Products.Configuration.ConfigurationHandler configurationHandler)
            : base(comIf, modeHandler, device, settingsService, eConnectApi, logger, configurationHandler)
        {
            this.configurationService = configurationService;
            this.alarmSimulatorService = alarmSimulatorService;
            this.deviceDiagnosticsHandler = deviceDiagnosticsHandler;
        }

        /// <inheritdoc />
        protected override void DeclareEvents(ConnectionTaskHandler.EventBuilder eventBuilder)
        {
            // Registered before base.DeclareEvents, so this step precedes the base class's steps
            // in the builder; the token is not forwarded to InitializeAsync.
            eventBuilder.Add("INIT_CONFIG", false, async (token) => { await configurationService.InitializeAsync(); });

            base.DeclareEvents(eventBuilder);

            eventBuilder.Add("INIT_DIAGNOSTICS", false, async (token) =>
            {
                // Initialize is called without await inside Task.Run, so it runs on a thread-pool
                // thread and the step ends when it returns. Task.Run gets no token, so cancelling
                // the step does not stop it.
                await Task.Run((() => { deviceDiagnosticsHandler.Initialize(); }));
            });

            eventBuilder.Add("INIT_ALARM_SIMULATION", false, async (token) =>
            {
                // Follows the same pattern as the diagnostics step: the alarm simulator's
                // Initialize runs on the thread pool and the step completes when it returns.
                await Task.Run((() => { alarmSimulatorService.Initialize(); }));
            });
        }
    }
}
