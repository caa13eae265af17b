/*
 * Declares the MX3plus connection steps. The device is first told over the interface that a
 * connection exists. Configuration is then initialized and the base class adds its steps.
 * Afterwards the volume service, diagnostics handler and alarm simulator are initialized. Compared
 * with the MX3 steps, the connection indication and the volume service are the additions.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Services.AlarmSimulator;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceDiagnostics;
using AlvoRia.Services.DeviceVolume;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;

namespace AlvoRia.Services.DeviceConnection.Products
{
    /// <summary>
    /// Handles connection with MX3plus device
    /// </summary>
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(AlvoRia.Products.MX3Plus))]
    public class Mx3PlusConnectedEventHandler : ConnectionTaskHandler
    {
        private IDeviceConfigurationService configurationService;
        private IAlarmSimulatorService alarmSimulatorService;
        private IDeviceSetVolumeService deviceSetVolumeService;
        private IDeviceDiagnosticsHandler deviceDiagnosticsHandler;

        /// <summary>
        /// Constructor for <see cref="Mx3PlusConnectedEventHandler"/>
        /// </summary>
        public Mx3PlusConnectedEventHandler(AlvoRia.ComInterfaces.IComIf comIf, IDeviceConfigurationService configurationService,
            IDeviceSetVolumeService deviceSetVolumeService, IAlarmSimulatorService alarmSimulatorService,
            IConfigModeService modeHandler, IProduct device, ISettingsService settingsService,
            IEConnectMobileClientApi eConnectApi, ILogger logger, IDeviceDiagnosticsHandler deviceDiagnosticsHandler,
            AlvoRia.Products.Configuration.ConfigurationHandler configurationHandler)
            : base(comIf, modeHandler, device, settingsService, eConnectApi, logger, configurationHandler)
        {
            this.configurationService = configurationService;
            this.alarmSimulatorService = alarmSimulatorService;
            this.deviceSetVolumeService = deviceSetVolumeService;
            this.deviceDiagnosticsHandler = deviceDiagnosticsHandler;
        }

        /// <inheritdoc />
        protected override void DeclareEvents(ConnectionTaskHandler.EventBuilder eventBuilder)
        {
            // Sends the MX3plus connected-indication command with the step's token. Because it is
            // added first, it precedes configuration initialization and all base steps.
            eventBuilder.Add("INDICATING_CONNECTION_ON_DEVICE", true, async (token) =>
            {
                await ComIf.SendReceive(AlvoRia.Products.MX3PlusCommands.ConnectedIndication(), token);
            });

            eventBuilder.Add("INIT_CONFIG", false, async (token) => { await configurationService.InitializeAsync(); });

            base.DeclareEvents(eventBuilder);

            // Added after base.DeclareEvents, so the volume step comes behind every base step.
            // Unlike the diagnostics and alarm steps, it awaits InitializeAsync directly instead
            // of going through Task.Run.
            eventBuilder.Add("INIT_VOLUME_SERVICE", false, async (token) => { await deviceSetVolumeService.InitializeAsync(); });

            eventBuilder.Add("INIT_DIAGNOSTICS", false, async (token) =>
            {
                // Initialize is called inside Task.Run without a token, so it runs off the calling
                // thread and cancelling the step's token does not stop it.
                await Task.Run((() => { deviceDiagnosticsHandler.Initialize(); }));
            });

            eventBuilder.Add("INIT_ALARM_SIMULATION", false, async (token) =>
            {
                // Runs the alarm simulator's Initialize the same way, as the last declared step.
                await Task.Run((() => { alarmSimulatorService.Initialize(); }));
            });
        }
    }
}
