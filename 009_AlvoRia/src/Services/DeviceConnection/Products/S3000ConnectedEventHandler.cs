/*
 * Declares the S3000 connection steps without calling base.DeclareEvents. Configuration is
 * initialized and the handler waits until the device is idle. The serial number is then read in
 * configuration mode, and the handler waits for idle again. Device information is fetched from the
 * cloud service by product id and serial, and finally diagnostics and alarm simulation are
 * initialized. The serial read must come before the cloud request, because that request sends the
 * Serial set there.
 */
using ValviMex.Logging.AppCenter;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.AlarmSimulator;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConnection.Exceptions;
using AlvoRia.Services.DeviceDiagnostics;
using AlvoRia.Services.DeviceIdleMode;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceConnection.Products
{
    /// <summary>
    /// Handles connection with S3000 device
    /// </summary>
    [ContextResolution(typeof(IDeviceConnectedEventHandler), typeof(S3000))]
    public class S3000ConnectedEventHandler : ConnectionTaskHandler
    {
        private IDeviceConfigurationService configurationService;
        private IIdleModeService idleModeService;
        private IAlarmSimulatorService alarmSimulatorService;
        private IDeviceDiagnosticsHandler deviceDiagnosticsHandler;

        /// <summary>
        /// Constructor for <see cref="S3000ConnectedEventHandler"/>
        /// </summary>
        public S3000ConnectedEventHandler(AlvoRia.ComInterfaces.IComIf comIf, IDeviceConfigurationService configurationService,
            ConfigurationHandler configurationHandler,
            IConfigModeService modeHandler, IProduct device, IEConnectMobileClientApi eConnectApi,
            IIdleModeService idleModeService, ISettingsService settingsService, IAlarmSimulatorService alarmSimulatorService,
            ILogger logger, IDeviceDiagnosticsHandler deviceDiagnosticsHandler)
            : base(comIf, modeHandler, device, settingsService, eConnectApi, logger, configurationHandler)
        {
            this.configurationService = configurationService;
            this.idleModeService = idleModeService;
            this.alarmSimulatorService = alarmSimulatorService;
            this.deviceDiagnosticsHandler = deviceDiagnosticsHandler;
        }

        /// <inheritdoc />
        protected override void DeclareEvents(ConnectionTaskHandler.EventBuilder eventBuilder)
        {
            eventBuilder
                .Add("INIT_CONFIG", false, async (token) => { await configurationService.InitializeAsync(); })
                .Add("REFRESHING_DEVICE_INFO", false, async (token) => { await idleModeService.WaitTillIdle(token); })
                .Add("GETTING_SERIAL_NUMBER", true, async (token) =>
                {
                    // Makes up to ten attempts to enter configuration mode. After a
                    // TaskCanceledException the step waits 1000 + attempt × 100 ms: 1000 ms after
                    // the first failure and 1900 ms after the tenth, 14500 ms of waiting at most.
                    // Other exceptions leave the step at once. After ten failures the loop ends
                    // without throwing and the serial read proceeds.
                    for (int attempt = 0; attempt < 10; attempt++)
                    {
                        try
                        {
                            await modeHandler.EnterConfigMode(token);
                            break;
                        }
                        catch (TaskCanceledException)
                        {
                            // The delay is not given the token, so cancellation is not observed by
                            // the delay itself.
                            await Task.Delay(1000 + attempt * 100);
                        }
                    }


                    // First throws InvalidOperationException when no parameter has the Id
                    // SERIAL_NUMBER, and the cast throws InvalidCastException if that parameter is
                    // not a StringControl.
                    var serialNumberParameter =
                        (StringControl)configurationHandler.Configuration.Parameters.First((pbc) =>
                            pbc.Id == "SERIAL_NUMBER");
                    await configurationHandler.ReadParameter(serialNumberParameter, token, false);
                    string serialNumber = serialNumberParameter.Value;
                    // A null or empty value aborts the step with SerialNotFetchedException before
                    // Serial is assigned and before ExitConfigMode is awaited.
                    if (string.IsNullOrEmpty(serialNumber))
                    {
                        throw new SerialNotFetchedException();
                    }

                    device.DeviceInfo.Serial = serialNumber;


                    await modeHandler.ExitConfigMode(token);
                })
                .Add("DEVICE_REBOOTING", true, async token => { await this.idleModeService.WaitTillIdle(token); })
                .Add("GETTING_INFO_FROM_CLOUD", true, async (token) =>
                {
                    var di = device.DeviceInfo;
                    // The source cancels when the EConnectApiTimeout preference elapses, or
                    // through the registration when the step's token is cancelled. Disposal runs
                    // in reverse order, so the registration is removed before the source is
                    // disposed.
                    using (var cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
                    using (var registration = token.Register((() => { cts?.Cancel(); })))
                    {
                        var request =
                            new GetDeviceInformationRequest(di.ProductInfo.Id, di.Serial);
                        try
                        {
                            // On success the cloud record replaces EConnectDeviceInformation. On
                            // any of the three caught failures it stays as it was and only a log
                            // entry is written. Other exception types propagate out of the step.
                            var info = await eConnectApi.GetDeviceInformation(request, cts.Token);
                            di.EConnectDeviceInformation = info;
                        }
                        catch (NoInternetAccessException e)
                        {
                            logger.LogDebug(e, "No internet access");
                        }
                        catch (NotLoggedInException e)
                        {
                            logger.LogDebug(e, "Not logged in");
                        }
                        catch (FailedRequestException e)
                        {
                            // The warning carries the product name and serial as an anonymous
                            // object alongside the exception.
                            logger.LogWarning(e,
                                new
                                {
                                    product = this.device.DeviceInfo.ProductInfo.Name,
                                    serial = this.device.DeviceInfo.Serial
                                }
                            );
                        }
                    }
                })
                .Add("INIT_DIAGNOSTICS", false, async (token) =>
                {
                    await Task.Run((() => { deviceDiagnosticsHandler.Initialize(); }));
                })
                .Add("INIT_ALARM_SIMULATION", false, async (token) =>
                {
                    await Task.Run((() => { alarmSimulatorService.Initialize(); }));
                })
                ;
        }
    }
}
