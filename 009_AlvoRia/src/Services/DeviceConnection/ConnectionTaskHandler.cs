/*
 * Builds and runs the ordered list of startup steps executed after a device connects. RunTaskAsync
 * asks DeclareEvents, which subclasses override, to fill an EventBuilder with labelled async
 * steps. It then passes each step to DoAsync in declaration order, and DoAsync raises TextFeedback
 * with the step's localization key before awaiting it. The base set reads a missing serial through
 * the configuration handler, and reads serial and IMEI for SL6. For SL6 with a known serial it
 * also fetches the cloud record and may push the IMEI to it. Steps share state only through the
 * injected device's DeviceInfo, which earlier steps write and later steps read.
 */
using System;
using System.Collections.Generic;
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
using AlvoRia.Services.ComInterfaces;
using AlvoRia.Services.DeviceConnection.Exceptions;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;

namespace AlvoRia.Services.DeviceConnection
{
    public class ConnectionTaskHandler : IDeviceConnectedEventHandler
    {
        /// <summary>
        /// One declared step. func receives the run's token, requireConnection marks a step that
        /// DoAsync skips on a phony interface, and localizationKey is the text raised as feedback
        /// before the step runs.
        /// </summary>
        protected class ConnectionTask
        {
            public Func<CancellationToken, Task> func;
            public bool requireConnection;
            public string localizationKey;
        }

        /// <summary>
        /// Fluent collector for steps. Add appends a step and returns the same builder so calls
        /// chain, and Tasks yields the steps in the order they were added, which is the order they
        /// run.
        /// </summary>
        protected class EventBuilder
        {
            private List<ConnectionTask> tasks;
            public IEnumerable<ConnectionTask> Tasks => tasks;
            public EventBuilder()
            {
                tasks = new List<ConnectionTask>();
            }

            public EventBuilder Add(string localizationKey, bool requireConnection, Func<CancellationToken, Task> func)
            {
                tasks.Add(new ConnectionTask()
                {
                    localizationKey = localizationKey,
                    requireConnection = requireConnection,
                    func = func,
                });
                return this;
            }
        }

        /// <summary>
        /// Raised once for each step that actually runs, with its localization key, just before the
        /// step starts; skipped steps raise nothing.
        /// </summary>
        public event EventHandler<string> TextFeedback;

        protected ConfigurationHandler configurationHandler;
        protected IComIf ComIf;
        protected IConfigModeService modeHandler;
        protected IProduct device;
        protected ISettingsService settingsService;
        protected IEConnectMobileClientApi eConnectApi;
        protected ILogger logger;

        public ConnectionTaskHandler(IComIf comIf, IConfigModeService modeHandler, IProduct device, ISettingsService settingsService, IEConnectMobileClientApi eConnectApi, ILogger logger, ConfigurationHandler configurationHandler)
        {
            ComIf = comIf;
            this.modeHandler = modeHandler;
            this.device = device;
            this.settingsService = settingsService;
            this.eConnectApi = eConnectApi;
            this.logger = logger;
            this.configurationHandler = configurationHandler;
        }

        /// <summary>
        /// Declares a fresh step list on every call, so the conditions in DeclareEvents see
        /// DeviceInfo as it is now, then awaits each step in turn. An exception from a step stops
        /// the remaining steps and propagates to the caller.
        /// </summary>
        public async Task RunTaskAsync(CancellationToken token)
        {
            var eb = InternalBuildEvent();
            foreach (var connectionTask in eb.Tasks)
            {
                await DoAsync(connectionTask.localizationKey, connectionTask.requireConnection, connectionTask.func, token);
            }
        }
        private EventBuilder InternalBuildEvent()
        {
            var eb = new EventBuilder();

            DeclareEvents(eb);

            return eb;
        }
        /// <summary>
        /// Conditions are evaluated here, while declaring, not when the steps run. A serial or IMEI
        /// filled in by one of these steps therefore does not change which steps are declared in
        /// the same run.
        /// </summary>
        protected virtual void DeclareEvents(EventBuilder eventBuilder)
        {
            // Only products that have no serial yet, other than GL6 and SL6, read it through the
            // SERIAL_NUMBER configuration parameter; SL6 gets its own step below.
            if (string.IsNullOrEmpty(device.DeviceInfo.Serial) &&
                device.DeviceInfo.ProductInfo.Id != Models.Products.GL6.GL6.ID &&
                device.DeviceInfo.ProductInfo.Id != AlvoRia.Products.SL6.ID)
            {
                eventBuilder
                    .Add(localizationKey: "GETTING_SERIAL_NUMBER",
                        requireConnection: true,
                        func: async (token) =>
                        {
                            // Up to five attempts to enter config mode. Each TaskCanceledException
                            // waits 1000 + 100·i ms, so 1000, 1100, 1200, 1300 and 1400 ms. Any
                            // other exception ends the step, and if all five attempts time out the
                            // loop ends and the read below is still tried.
                            for (int i = 0; i < 5; i++)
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
                            // First throws if no parameter has this id, and the cast requires it
                            // to be a StringControl. ReadParameter then fills its Value from the
                            // device.
                            var serialNumberParameter = (StringControl)configurationHandler.Configuration.Parameters.First(pbc => pbc.Id == "SERIAL_NUMBER");
                            await configurationHandler.ReadParameter(serialNumberParameter, token);
                            var serialNumber = serialNumberParameter.Value;
                            logger.LogDebug($"Fetched serial number: {serialNumber}");
                            // A null or empty serial aborts the step with
                            // SerialNotFetchedException, which DeviceConnectionService reports as
                            // SERIAL_NOT_FETCHED. The serial is stored only when it is non-empty.
                            if (string.IsNullOrEmpty(serialNumber))
                            {
                                throw new SerialNotFetchedException();
                            }
                            device.DeviceInfo.Serial = serialNumber;
                            await modeHandler.ExitConfigMode(token);
                        });

            }

            // SL6 reads its serial and IMEI with SL6Plus read commands instead of the
            // configuration handler. Only SL6 receives the cloud steps and the demo-value handling
            // that follow inside this block.
            if (device.DeviceInfo.ProductInfo.Id == SL6.ID)
            {
                eventBuilder
                    .Add(localizationKey: "GETTING_IMEI_AND_SERIAL_NUMBER_FROM_CONFIG",
                        requireConnection: true,
                        func: async (token) =>
                        {
                            for (int i = 0; i < 5; i++)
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

                            // FETCHING SERIAL NUMBER
                            var serialNumberControl = new StringControl(7000);
                            // SendReceive fills cmd.Response, and its Data is decoded into the
                            // control; the IMEI read below follows the same pattern.
                            var cmd = AlvoRia.Models.Products.SL6PlusCommands.ReadParameter(serialNumberControl);
                            await ComIf.SendReceive(cmd, token);
                            serialNumberControl.SetValueFromMessageValviMexProStyle(cmd.Response.Data);
                            logger.LogDebug($"Fetched serial number: {serialNumberControl.Value}");
                            if (string.IsNullOrEmpty(serialNumberControl.Value))
                            {
                                throw new SerialNotFetchedException();
                            }
                            device.DeviceInfo.Serial = serialNumberControl.Value;

                            // FETCHING IMEI NUMBER
                            var imeiNumberControl = new StringControl(7007);
                            cmd = SL6PlusCommands.ReadParameter(imeiNumberControl);
                            await ComIf.SendReceive(cmd, token);
                            imeiNumberControl.SetValueFromMessageValviMexProStyle(cmd.Response.Data);
                            logger.LogDebug($"Fetched IMEI number: {imeiNumberControl.Value}");
                            // Unlike the serial, an empty IMEI is stored without raising an error.
                            device.DeviceInfo.IMEINumber = imeiNumberControl.Value;
                            await modeHandler.ExitConfigMode(token);
                        });

            // The cloud steps need a serial. Because this is checked while declaring, a serial
            // fetched by the SL6 step above only takes effect on a later run.
            if (!string.IsNullOrEmpty(device.DeviceInfo.Serial))
            {
                // Get info from cloud
                {
                    eventBuilder
                    .Add(localizationKey: "GETTING_INFO_FROM_CLOUD",
                        requireConnection: true,
                        func: async (token) =>
                        {
                            var deviceInfo = device.DeviceInfo;
                            // The request gets its own timeout from preferences, and the
                            // registration on the caller's token cancels it early as well.
                            // Disposing the registration ends that link.
                            using (var cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
                            using (token.Register(() => cts?.Cancel()))
                            {
                                var request = new GetDeviceInformationRequest(productId: deviceInfo.ProductInfo.Id,
                                                                            serialNumber: deviceInfo.Serial);
                                // No internet access, not being logged in and a failed request are
                                // logged and swallowed, leaving EConnectDeviceInformation
                                // unchanged so the run continues. Any other exception ends the
                                // run.
                                try
                                {
                                    logger.LogDebug("Fetching device info from Orion...");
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
                        });
                }

                // Pushing IMEI number to cloud
                if (device.DeviceInfo.IMEINumber != null &&
                    !device.DeviceInfo.IMEINumber.Equals(device.DeviceInfo.EConnectDeviceInformation.IMEINumber))
                {
                    // Declared only when an IMEI is known and differs from the cloud record's
                    // IMEI. That record is the one held at declaration time, before this run's
                    // cloud fetch.
                    eventBuilder
                        .Add(localizationKey: "PUSHING_IMEI_SERIAL_NUMBER_TO_ORION",
                            requireConnection: true,
                            func: async (token) =>
                            {
                                var deviceInfo = device.DeviceInfo;
                                using (var cts = new CancellationTokenSource(settingsService.Preferences.EConnectApiTimeout))
                                using (token.Register(() => cts?.Cancel()))
                                {
                                    var request = new PatchDeviceInformationRequest(productId: deviceInfo.ProductInfo.Id,
                                                                            serialNumber: deviceInfo.Serial,
                                                                            imeiNumber: deviceInfo.IMEINumber);
                                    try
                                    {
                                        logger.LogDebug($"Pushing device info to Orion...");
                                        await eConnectApi.PatchDeviceInformation(request, cts.Token);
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
                            });
                }
            }
            // With the demo interface, SL6 switches it to demo values; every other product
            // switches them off in the else branch.
            if(ComIf is PhonyComIf phonyComIf)
            {
                phonyComIf.SetDemoValue = true;
            }
            }
            else
            {
                if (ComIf is PhonyComIf phonyComIf)
                {
                    phonyComIf.SetDemoValue = false;
                }
            }
        }

        /// <summary>
        /// Runs one step unless the token is already cancelled, in which case it returns without
        /// throwing, or the interface is phony and the step needs a real connection. Both checks
        /// are made for each step, so cancelling mid-run quietly skips the remaining steps.
        /// </summary>
        private async Task DoAsync(string localizationKey, bool requireConnection,
            Func<CancellationToken, Task> func, CancellationToken cancellationToken)
        {
            if(cancellationToken.IsCancellationRequested)
            {
                return;
            }
            if(ComIf.IsPhony & requireConnection)
            {
                return;
            }
            TextFeedback?.Invoke(this, localizationKey);
            await func(cancellationToken);
        }
    }
}
