/*
 * Declares the startup steps for the handler attributed to SL1 and SL2, replacing the base step
 * set rather than extending it. Steps run in the order chained: configuration setup, a wait for
 * idle, a config-mode serial read, a second idle wait, a cloud lookup, then diagnostics and alarm
 * simulation setup. The serial step writes DeviceInfo.Serial, which the cloud request reads. The
 * cloud step stores its result in DeviceInfo.EConnectDeviceInformation for the version comparison
 * in DeviceConnectionService. With a phony interface only the four steps marked requireConnection
 * false run.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.Logging.AppCenter;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.AlarmSimulator;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceDiagnostics;
using AlvoRia.Services.DeviceIdleMode;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;

namespace AlvoRia.Services.DeviceConnection.Products
{
    [AlvoRia.ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(SL1))]
    [AlvoRia.ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(SL2))]
    public class ConnectableConnectedEventHandler : ConnectionTaskHandler
    {
        private IDeviceConfigurationService configurationService;
        private IIdleModeService idleModeService;
        private IAlarmSimulatorService alarmSimulatorService;
        private IDeviceDiagnosticsHandler deviceDiagnosticsHandler;

        public ConnectableConnectedEventHandler(IComIf comIf, IDeviceConfigurationService configurationService, AlvoRia.Products.Configuration.ConfigurationHandler configurationHandler, IConfigModeService modeHandler, IProduct device, IEConnectMobileClientApi eConnectApi, IIdleModeService idleModeService, ISettingsService settingsService, IAlarmSimulatorService alarmSimulatorService, Microsoft.Extensions.Logging.ILogger logger, IDeviceDiagnosticsHandler deviceDiagnosticsHandler)
            : base(comIf, modeHandler, device, settingsService, eConnectApi, logger, configurationHandler)
        {
            this.configurationService = configurationService;
            this.idleModeService = idleModeService;
            this.alarmSimulatorService = alarmSimulatorService;
            this.deviceDiagnosticsHandler = deviceDiagnosticsHandler;
        }

        /// <summary>
        /// Does not call the base method, so none of the base serial, SL6 or cloud conditions
        /// apply. The serial is read on every run even when it is already known, and the cloud step
        /// is declared without checking for a serial.
        /// </summary>
        protected override void DeclareEvents(EventBuilder eventBuilder)
        {
            eventBuilder
                .Add(localizationKey: "INIT_CONFIG",
                    requireConnection: false,
                    func: async (token) =>
                    {
                        await configurationService.InitializeAsync();
                    })
                .Add(localizationKey: "REFRESHING_DEVICE_INFO",
                requireConnection: false,
                func: async (token) =>
                    {
                        // Waits for idle before config mode is entered. DEVICE_REBOOTING repeats
                        // the wait after the serial read, and only that second wait is skipped
                        // with a phony interface.
                        await idleModeService.WaitTillIdle(token);
                    })
                .Add(localizationKey: "GETTING_SERIAL_NUMBER",
                    requireConnection: true,
                    func: async (token) =>
                    {
                        // Ten attempts here, against five in the base class. Waits grow as 1000,
                        // 1100 … 1900 ms, 14.5 s in all, and after the tenth timeout the read is
                        // still tried.
                        for (int i = 0; i < 10; i++)
                        {
                            try
                            {
                                await modeHandler.EnterConfigMode(token);
                                break;
                            }
                            catch (System.Threading.Tasks.TaskCanceledException _)
                            {
                                await System.Threading.Tasks.Task.Delay(1000 + (100 * i));
                            }
                        }
                        // Same contract as the base step: a missing parameter or failed cast
                        // throws, and an empty value throws SerialNotFetchedException and leaves
                        // the stored serial unchanged.
                        var serialNumberParameter = (StringControl)configurationHandler.Configuration.Parameters.First(pbc => pbc.Id == "SERIAL_NUMBER");
                        await configurationHandler.ReadParameter(serialNumberParameter, token);
                        var serialNumber = serialNumberParameter.Value;
                        if (string.IsNullOrEmpty(serialNumber))
                        {
                            throw new Exceptions.SerialNotFetchedException();
                        }
                        device.DeviceInfo.Serial = serialNumber;
                        await modeHandler.ExitConfigMode(token);
                    })
                .Add(localizationKey: "DEVICE_REBOOTING",
                    requireConnection: true,
                    func: async (token) =>
                    {
                        await idleModeService.WaitTillIdle(token);
                    })
                .Add(localizationKey: "GETTING_INFO_FROM_CLOUD",
                    requireConnection: true,
                    func: async (token) =>
                    {
                        var deviceInfo = device.DeviceInfo;
                        // Uses its own timeout from preferences, linked to the run's token. The
                        // three known API failures are logged and the run continues, leaving
                        // EConnectDeviceInformation as it was.
                        using (var cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
                        using (token.Register(() => cts?.Cancel()))
                        {
                            var request = new GetDeviceInformationRequest(productId: deviceInfo.ProductInfo.Id,
                                                                        serialNumber: deviceInfo.Serial);
                            try
                            {
                                var result = await eConnectApi.GetDeviceInformation(request, cts.Token);
                                deviceInfo.EConnectDeviceInformation = result;
                            }
                            catch (NoInternetAccessException noInternetException)
                            {
                                logger.LogDebug(noInternetException, "No internet access");
                            }
                            catch (NotLoggedInException notLoggedInException)
                            {
                                logger.LogDebug(notLoggedInException, "Not logged in");
                            }
                            catch (FailedRequestException exception)
                            {
                                logger.LogWarning(exception, new
                                {
                                    ProductName = device.DeviceInfo.ProductInfo.Name,
                                    SerialNumber = device.DeviceInfo.Serial
                                });
                            }
                        }
                    })
                .Add(localizationKey: "INIT_DIAGNOSTICS",
                    requireConnection: false,
                    func: async (token) =>
                    {
                        // Task.Run moves the synchronous Initialize call off the calling thread;
                        // the step still waits for it to finish before the next step starts.
                        await System.Threading.Tasks.Task.Run(() => deviceDiagnosticsHandler.Initialize());
                    })
                .Add(localizationKey: "INIT_ALARM_SIMULATION",
                    requireConnection: false,
                    func: async (token) =>
                    {
                        await System.Threading.Tasks.Task.Run(() => alarmSimulatorService.Initialize());
                    });
        }
    }

}
