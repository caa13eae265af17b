/*
 * Drives a device session in two phases. ConnectAsync retries the BLE step list until it
 * completes, and InitializeDeviceAsync runs the product's step list, maps its failures to fixed
 * message keys, then queues a version update for the cloud. Feedback from either step list is
 * forwarded through Feedback only while that list runs, and finally blocks remove the
 * subscription. Cancelling the token passed to ConnectAsync triggers Disconnect, which stops
 * keep-alive and closes a non-phony interface.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Messages;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConnection.Exceptions;
using AlvoRia.Services.Settings;
using AlvoRia.Products;
using AlvoRia.Services.DeviceConnection.Products;

namespace AlvoRia.Services.DeviceConnection
{
    public class DeviceConnectionService : IDeviceConnectionService
    {
        IComIf comIf;
        private AlvoRia.Models.Products.IProduct device;
        IDeviceConnectedEventHandler deviceConnectedEventHandler;
        private ILogger logger;
        private IMessengerHub messengerHub;
        private IChangeLogFileSystemCache changeLogFileSystemCache;
        ISettingsService settingsService;
        IEConnectMobileClientApi eConnectApi;
        BleConnectionTaskHandler bleConnectedEventHandler;

        /// <summary>
        /// The events start with an empty handler so they can be raised without null checks.
        /// </summary>
        public event EventHandler<string> Feedback = (_,__) => { };
        public event EventHandler PasswordRequested = (_, __) => { };
        public event EventHandler<string> ErrorFeedback = (_,__) => { };

        public DeviceConnectionService(AlvoRia.Models.Products.IProduct device,
                            IDeviceConnectedEventHandler deviceConnectedEventHandler,
                            IComIf comIf,
                            ILogger logger,
                            IMessengerHub messengerHub,
                            IChangeLogFileSystemCache changeLogFileSystemCache,
                            ISettingsService settingsService,
                            IEConnectMobileClientApi eConnectApi,
                            BleConnectionTaskHandler bleConnectedEventHandler)
        {
            this.comIf = comIf;
            this.device = device;
            this.deviceConnectedEventHandler = deviceConnectedEventHandler;
            this.logger = logger;
            this.messengerHub = messengerHub;
            this.changeLogFileSystemCache = changeLogFileSystemCache;
            this.settingsService = settingsService;
            this.eConnectApi = eConnectApi;
            this.bleConnectedEventHandler = bleConnectedEventHandler;
        }

        /// <summary>
        /// KeepAliveStopMessage is published even for a phony interface. Disconnect failures are
        /// logged, never thrown, so this can run from the cancellation callback and from the retry
        /// loop.
        /// </summary>
        public async Task Disconnect()
        {
            messengerHub.Publish(this, new KeepAliveStopMessage());
            if ( comIf.IsPhony == false )
            {
                try
                {
                    await comIf.Disconnect();
                }
                catch(Exception e)
                {
                    logger.LogWarning(e, "Failed to disconnect");
                }
            }
        }

        public async Task<bool> ConnectAsync(CancellationToken token)
        {
            // The registration lives as long as the token, so cancelling it at any later time,
            // even after a successful connect, disconnects.
            token.Register(async () => await Disconnect());
            // Retries until the BLE steps finish without an exception. After each failure it
            // disconnects and waits 3 s before the next attempt, so the method returns true
            // unless the token is cancelled, which throws.
            while (true)
            {
                try
                {
                    // The handler is subscribed for each attempt and removed in finally, so
                    // retries never stack duplicate handlers.
                    bleConnectedEventHandler.TextFeedback += ConnectedEventHandler_TextFeedback;
                    await bleConnectedEventHandler.RunTaskAsync(token);
                    break;
                }
                catch (System.Exception e)
                {
                    // On cancellation the original exception is rethrown instead of being reported
                    // as an error.
                    if (token.IsCancellationRequested)
                        throw;
                    ErrorFeedback(this, "ERROR: " + e.Message);
                    await Disconnect();
                }
                finally
                {
                    bleConnectedEventHandler.TextFeedback -= ConnectedEventHandler_TextFeedback;
                }
                // Reached only after a failure, because a successful attempt breaks out first.
                // Cancellation during this wait throws from Task.Delay.
                await Task.Delay(3000, token);
            }
            return true;
        }

        /// <summary>
        /// Synchronous despite its name: it builds a patch with the current serial, IMEI and
        /// versions and commits it to the change-log cache rather than calling the API. Demo
        /// devices are never reported.
        /// </summary>
        private void PostDeviceInfoAsync()
        {
            if (device.DeviceInfo.IsDemoDevice)
                return;
            // Either the hardware or the firmware version, as far as it is sent below, must differ
            // from the cloud record. With no cloud record the comparisons are against null, so any
            // known versions count as different.
            if (device.DeviceInfo?.HardwareVersion?.Major != device.DeviceInfo.EConnectDeviceInformation?.Hw.Major
                || device.DeviceInfo?.FirmwareVersion?.Major != device.DeviceInfo.EConnectDeviceInformation?.Fw.Major
                || device.DeviceInfo?.FirmwareVersion?.Minor != device.DeviceInfo.EConnectDeviceInformation?.Fw.Minor)
            {
                // Any exception while building or committing the request is caught by
                // InitializeDeviceAsync and logged as a warning.
                var request = new PatchDeviceInformationRequest(device.DeviceInfo.ProductInfo.Id,
                    device.DeviceInfo.Serial, device.DeviceInfo.IMEINumber);
                request.Unit.SoftwareVersionMajor = device.DeviceInfo.FirmwareVersion.Major;
                request.Unit.SoftwareVersionMinor = device.DeviceInfo.FirmwareVersion.Minor;
                request.Unit.HardwareVersion = device.DeviceInfo.HardwareVersion.Major;
                changeLogFileSystemCache.Push(request);
                changeLogFileSystemCache.Commit();
            }
        }
        /// <summary>
        /// Runs the product's step list, which may fill DeviceInfo.EConnectDeviceInformation, and
        /// then compares the device versions against that record. A missing serial surfaces as an
        /// exception with message SERIAL_NOT_FETCHED and no inner exception. Any other step
        /// failure, including an OperationCanceledException thrown inside a step, becomes
        /// DISMISSED_BY_DEVICE wrapping the cause.
        /// </summary>
        public async Task InitializeDeviceAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            Feedback(this, "INITIALIZING_CONNECTION_ON_DEVICE");
            try
            {
                deviceConnectedEventHandler.TextFeedback += ConnectedEventHandler_TextFeedback;
                await deviceConnectedEventHandler.RunTaskAsync(token);
            }
            catch (SerialNotFetchedException)
            {
                throw new Exception("SERIAL_NOT_FETCHED");
            }
            catch (Exception e)
            {
                throw new Exception("DISMISSED_BY_DEVICE",e);
            }
            finally
            {
                deviceConnectedEventHandler.TextFeedback -= ConnectedEventHandler_TextFeedback;
            }
            // Checked again because the step list returns silently when cancelled; this turns that
            // case into an OperationCanceledException before anything is uploaded.
            token.ThrowIfCancellationRequested();
            Feedback(this, "UPLOADING_DEVICE_INFO");
            try
            {
                PostDeviceInfoAsync();
            }
            catch (Exception e)
            {
                logger.LogWarning(e,"Failed to syncronize data with cloud");
            }
            Feedback(this, "INITIALIZING_CONFIGURATION_HANDLER");
        }

        /// <summary>
        /// Re-raises step feedback with this service as the sender.
        /// </summary>
        private void ConnectedEventHandler_TextFeedback(object sender, string e)
        {
            Feedback(this, e);
        }
    }
}
