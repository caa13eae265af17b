/*
 * Declares the ordered steps run after an SL6Plus device connects. Steps are added in this
 * sequence: an optional hardware warning, the connected indication sent to the device,
 * configuration set-up, the base handler's steps, then diagnostics and alarm simulation set-up.
 * Each step is an async delegate that receives a cancellation token, together with a label key and
 * a flag.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.Localization;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.AlarmSimulator;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceDiagnostics;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;

namespace AlvoRia.Services.DeviceConnection.Products
{
    /// <summary>
    /// The attribute ties this handler to IDeviceConnectedEventHandler for the SL6Plus product
    /// type.
    /// </summary>
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(SL6Plus))]
    public class Sl6PlusConnectedEventHandler : ConnectionTaskHandler
    {
        private readonly IDeviceConfigurationService configurationService;
        private readonly IDeviceDiagnosticsHandler deviceDiagnosticsHandler;
        private readonly IAlarmSimulatorService alarmSimulatorService;
        private readonly IUserDialogs userDialogs;
        private readonly ILocalizer localizer;

        public Sl6PlusConnectedEventHandler(
            IComIf comIf,
            IDeviceConfigurationService configurationService,
            IDeviceDiagnosticsHandler deviceDiagnosticsHandler,
            IAlarmSimulatorService alarmSimulatorService,
            IConfigModeService modeHandler,
            IProduct device,
            ISettingsService settingsService,
            IEConnectMobileClientApi eConnectApi,
            ILogger logger,
            IUserDialogs userDialogs,
            ILocalizer localizer,
            ConfigurationHandler configurationHandler)
            : base(comIf, modeHandler, device, settingsService, eConnectApi, logger, configurationHandler)
        {
            // The base class gets the shared connection services; these fields hold only what this
            // product's extra steps use.
            this.configurationService = configurationService;
            this.deviceDiagnosticsHandler = deviceDiagnosticsHandler;
            this.alarmSimulatorService = alarmSimulatorService;
            this.userDialogs = userDialogs;
            this.localizer = localizer;
        }

        protected override void DeclareEvents(EventBuilder eventBuilder)
        {
            // Adds a warning step only for hardware version 0.0 or below, e.g. 0.0 adds it and 0.1
            // does not; it is added before every other step.
            if (device.DeviceInfo.HardwareVersion <= new Version(0, 0))
            {
                eventBuilder.Add(
                    string.Empty,
                    false,
                    async token =>
                    {
                        // Title and text come from localizer keys; the token is not passed to the
                        // dialog.
                        await userDialogs.AlertAsync(
                            localizer["HARDWARE_SOFTWARE_COMPATIBILITY_WARNING_DESCRIPTION"],
                            localizer["HARDWARE_VERSION_WARNING_TITLE"]);
                    });
            }

            eventBuilder.Add(
                "INDICATING_CONNECTION_ON_DEVICE",
                true,
                async (token) =>
                {
                    // The token goes to SendReceive, so this exchange with the device can be
                    // cancelled.
                    await ComIf.SendReceive(SL6PlusCommands.ConnectedIndication(), token);
                });

            // Configuration set-up is added before the base steps, so it comes ahead of them in
            // the sequence.
            eventBuilder.Add(
                "INIT_CONFIG",
                false,
                async token =>
                {
                    await configurationService.InitializeAsync();
                });

            // The base steps fall between configuration set-up and the diagnostics and alarm
            // steps.
            base.DeclareEvents(eventBuilder);

            eventBuilder.Add(
                "INIT_DIAGNOSTICS",
                false,
                async token =>
                {
                    // Task.Run moves the synchronous Initialize off the calling thread and lets
                    // the step await it.
                    await Task.Run(() => deviceDiagnosticsHandler.Initialize());
                });

            eventBuilder.Add(
                "INIT_ALARM_SIMULATION",
                false,
                async token =>
                {
                    // Same pattern as diagnostics: the synchronous Initialize runs on the thread
                    // pool and is awaited.
                    await Task.Run(() => alarmSimulatorService.Initialize());
                });
        }
    }
}
