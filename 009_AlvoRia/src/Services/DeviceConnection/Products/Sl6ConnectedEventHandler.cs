/*
 * Declares the SL6 connection steps. When the device reports a hardware version of 0.0 or lower, a
 * step that shows a localized hardware and software compatibility alert is added first.
 * Configuration initialization follows, then the base class's steps, then initialization of
 * diagnostics and alarm simulation.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.eConnect.MobileClientApi;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.AlarmSimulator;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceDiagnostics;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;

namespace AlvoRia.Services.DeviceConnection.Products
{
    /// <summary>
    /// Handles connection with SL6 device
    /// </summary>
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(SL6))]
    public class Sl6ConnectedEventHandler : ConnectionTaskHandler
    {
        private IDeviceConfigurationService configurationService;
        private IAlarmSimulatorService alarmSimulatorService;
        private IDeviceDiagnosticsHandler deviceDiagnosticsHandler;
        private IUserDialogs userDialogs;
        private ILocalizer localizer;

        /// <summary>
        /// Constructor for <see cref="Sl6ConnectedEventHandler"/>
        /// </summary>
        public Sl6ConnectedEventHandler(AlvoRia.ComInterfaces.IComIf comIf, IDeviceConfigurationService configurationService,
            IDeviceDiagnosticsHandler deviceDiagnosticsHandler, IAlarmSimulatorService alarmSimulatorService,
            IConfigModeService modeHandler, IProduct device, ISettingsService settingsService,
            IEConnectMobileClientApi eConnectApi, ILogger logger, IUserDialogs userDialogs, ILocalizer localizer, ConfigurationHandler configurationHandler)
            : base(comIf, modeHandler, device, settingsService, eConnectApi, logger, configurationHandler)
        {
            this.configurationService = configurationService;
            this.alarmSimulatorService = alarmSimulatorService;
            this.deviceDiagnosticsHandler = deviceDiagnosticsHandler;
            this.userDialogs = userDialogs;
            this.localizer = localizer;
        }

        /// <inheritdoc />
        protected override void DeclareEvents(ConnectionTaskHandler.EventBuilder eventBuilder)
        {
            // This check runs when the steps are declared, not when they run, so HardwareVersion
            // must already be set on the device info. Version(0, 0) has an undefined build and
            // revision, so 0.0 matches, while 0.0.0 compares greater and does not. A null
            // HardwareVersion also counts as lower or equal under Version's operator.
            if (this.device.DeviceInfo.HardwareVersion <= new Version(0, 0))
            {
                // The step has an empty name. AlertAsync is awaited, so the step finishes only
                // when the user dismisses the alert.
                eventBuilder.Add(string.Empty, false, async token =>
                {
                    await userDialogs.AlertAsync(
                        localizer["HARDWARE_SOFTWARE_COMPATIBILITY_WARNING_DESCRIPTION"],
                        localizer["HARDWARE_SOFTWARE_COMPATIBILITY_WARNING_TITLE"]);
                });
            }
                
            
            eventBuilder.Add("INIT_CONFIG", false, async (token) => { await configurationService.InitializeAsync(); });


            base.DeclareEvents(eventBuilder);

            // Diagnostics and alarm simulator initialization are added after the base steps. Each
            // runs its Initialize through Task.Run without the step's token.
            eventBuilder.Add("INIT_DIAGNOSTICS", false, async (token) =>
            {
                await Task.Run((() => { deviceDiagnosticsHandler.Initialize(); }));
            });

            eventBuilder.Add("INIT_ALARM_SIMULATION", false, async (token) =>
            {
                await Task.Run((() => { alarmSimulatorService.Initialize(); }));
            });
        }
    }
}
