/*
 * Runs a device's alarm-simulation mode over a communication interface. Initialize builds the
 * alarm list from the configured enum, StartAsync sends the enter-mode command and sets up DTMF
 * monitoring, and StopAsync aborts, clears and leaves the mode. Each device command comes from a
 * factory delegate in AlarmSimConfig, so each product's behaviour is set there. DTMF data reaches
 * OnDtmfMonitorData in one of two ways: pushed through the interface's MessageReceived event in
 * Listener mode, or pulled by a background loop in Poller mode. For SL6 devices, main unit status
 * reads refresh CallingInterfaces. A BLE disconnect cancels the shared token sources, which ends
 * the loops and makes StopAsync skip device traffic.
 */
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Extensions;
using AlvoRia.Messages;
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Data;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static AlvoRia.Products.CommonSerialDataCommands.SimulateAlarmCommand;

namespace AlvoRia.Services.AlarmSimulator
{
    [DependencyRegistration(typeof(IAlarmSimulatorService), DependencyRegistrationMethod.HierarchicalLifetimeManager)]
    public class AlarmSimulatorService : IAlarmSimulatorService, IDisposable
    {
        /// <summary>
        /// Occurs when DTMF-monitor message is received
        /// </summary>
        public event EventHandler<DtmfMonitorData> OnDtmfMonitorData = delegate { };

        public IReadOnlyList<Alarm> Alarms => alarms;
        /// <summary>
        /// Evaluated on every read by passing the device's current DeviceInfo to the configured
        /// delegate.
        /// </summary>
        public bool CanSelectCallingInterface => config.CanSelectCallingInterface.Invoke(device.DeviceInfo);
        /// <summary>
        /// The polling code clears and refills this list in place, and AddAllInterfaces replaces it
        /// outright, so readers may see its contents change while the service runs.
        /// </summary>
        public List<CallingInterface> CallingInterfaces { get; set; }

        private IComIf comIf;
        private ILocalizer localizer;
        private IMessengerHub messengerHub;
        private ILogger logger;
        private IProduct device;
        private List<Alarm> alarms;
        private AlarmSimConfig config;
        private SubscriptionToken bleDisconnectedSubscriptionToken;
        /// <summary>
        /// Shared by StartAsync, StopAsync, the poll loop and the disconnect handler; once it is
        /// cancelled, StopAsync sends no device commands.
        /// </summary>
        private CancellationTokenSource dtmfTokenSource;
        private CancellationTokenSource callingInterfaceTokenSource;
        /// <summary>
        /// Guards StartAsync and StopAsync so repeated calls do nothing.
        /// </summary>
        private bool isRunning;

        public AlarmSimulatorService(IComIf comIf, IProduct device, AlarmSimConfig config, ILocalizer localizer, IMessengerHub messengerHub, ILogger logger)
        {
            alarms = new List<Alarm>();
            this.config = config;
            this.comIf = comIf;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
            this.logger = logger;
            this.device = device;

            isRunning = false;
            CallingInterfaces = new List<CallingInterface>();

            dtmfTokenSource = new CancellationTokenSource();
            callingInterfaceTokenSource = new CancellationTokenSource();
        }

        public void Initialize()
        {
            // Every value of the configured enum needs a DisplayAttribute, or initialization
            // throws. The attribute's Value is used as the localization key for the alarm's
            // display name. Entries are appended to the existing list.
            foreach (Enum value in Enum.GetValues(config.AlarmTypesEnumType))
            {
                var alarmTypeAttribute = value.GetAttribute<DisplayAttribute>() ?? throw new Exception($"{config.GetType().Name} fails to enumerate alarm types. {value} is missing attribute {nameof(DisplayAttribute)}");
                alarms.Add(new Alarm(value, localizer[alarmTypeAttribute.Value]));
            }
        }

        private void ComIf_MessageReceived(object sender, SlProtocolMessage slProtocolMessage)
        {
            // Attached only in Listener mode; the configured parser returns null for messages that
            // carry no DTMF data.
            var dtmfMonitorData = config.ParseDtmfMessage.Invoke(slProtocolMessage);

            // Most of the time the message is not relevant for dtmf-monitor
            if (dtmfMonitorData == null)
                return;

            OnDtmfMonitorData.Invoke(this, dtmfMonitorData);
        }

        public async Task StartAsync()
        {
            if (isRunning)
                return;

            isRunning = true;

            // Subscribed first so that a disconnect during the enter-mode exchange still cancels
            // the token passed to it.
            bleDisconnectedSubscriptionToken = messengerHub.Subscribe<BleDisconnectedMessage>(ComIf_Disconnected);

            // A phony interface gets all three calling interfaces and no device traffic, but the
            // service still counts as running.
            if (comIf.IsPhony)
            {
                AddAllInterfaces();
                return;
            }

            SerialDataCommand enterModeCommand;
            // With no enter-mode command configured, start ends here and the service stays marked
            // running.
            if (config.CreateEnterModeCommand == null)
                return;

            // Configuration is checked before anything is sent: Listener mode needs a parser, and
            // Poller mode needs both a poll-queue command and a poll interval.
            if (config.DtmfMonitorMode == Models.AlarmSimulator.DtmfMonitorMode.Listener)
            {
                if (config.ParseDtmfMessage == null)
                    throw new Exception($"{config.GetType().Name} is missing configuration parameter {nameof(config.ParseDtmfMessage)}");

                comIf.MessageReceived += ComIf_MessageReceived;
            }
            else if (config.DtmfMonitorMode == Models.AlarmSimulator.DtmfMonitorMode.Poller)
            {
                if (config.CreatePollQueueCommand == null)
                    throw new Exception($"{config.GetType().Name} is missing configuration parameter {nameof(config.CreatePollQueueCommand)}");

                if (config.PollInterval == null)
                    throw new Exception($"{config.GetType().Name} is missing configuration parameter {nameof(config.PollInterval)}");
            }

            enterModeCommand = config.CreateEnterModeCommand.Invoke();

            dtmfTokenSource = new CancellationTokenSource();
            try
            {
                // This token is also the one a BLE disconnect cancels, so losing the link aborts
                // the enter-mode exchange.
                await comIf.SendReceive(enterModeCommand, dtmfTokenSource.Token);
            }
            catch
            {
                // Undoes the listener hook and the disconnect subscription and clears isRunning,
                // so StartAsync can be retried after the failure is rethrown.
                if (config.DtmfMonitorMode == Models.AlarmSimulator.DtmfMonitorMode.Listener)
                    comIf.MessageReceived -= ComIf_MessageReceived;
                messengerHub.Unsubscribe<BleDisconnectedMessage>(bleDisconnectedSubscriptionToken);
                isRunning = false;
                throw;
            }

            // Auto is always offered; the remaining interfaces are added by AddAllInterfaces or by
            // status polling.
            CallingInterfaces.Add(CallingInterface.Auto);

            // Poller mode returns here, before the keep-alive start and the SL6 interface loop.
            // For SL6 devices, the DTMF loop refreshes the calling interfaces itself; for other
            // devices the list stays at Auto only.
            if (config.DtmfMonitorMode == Models.AlarmSimulator.DtmfMonitorMode.Poller)
            {
                // Cancel possibly existing monitoring task
                dtmfTokenSource?.Cancel();
                dtmfTokenSource?.Dispose();

                dtmfTokenSource = new CancellationTokenSource();

                // Fire-and-forget: the loop runs on its own until dtmfTokenSource is cancelled.
                PollDtmfMonitorData();
                return;
            }

            messengerHub.Publish(this, new KeepAliveStartMessage(comIf, config.KeepAliveConfig));

            if (device.DeviceInfo.ProductInfo.Id == SL6.ID)
            {
                PollAvailableInterfaces();
            }
            else
            {
                AddAllInterfaces();
            }
        }

        private void AddAllInterfaces()
        {
            CallingInterfaces = new List<CallingInterface>()
            {
                CallingInterface.Auto,
                CallingInterface.Gsm,
                CallingInterface.Pstn
            };
        }

        public async Task StopAsync()
        {
            if (!isRunning)
                return;

            // The three commands are sent in order: abort, clear, then exit. They are skipped when
            // the token was already cancelled, for example by a BLE disconnect.
            if (!dtmfTokenSource.IsCancellationRequested)
            {
                await AbortAlarmAsync(dtmfTokenSource.Token);
                await ClearActiveAlarmAsync(dtmfTokenSource.Token);
                await ExitModeAsync(dtmfTokenSource.Token);
            }

            if (config.DtmfMonitorMode == DtmfMonitorMode.Listener)
            {
                comIf.MessageReceived -= ComIf_MessageReceived;
            }

            messengerHub.Publish(this, new KeepAliveStopMessage());

            messengerHub.Unsubscribe<BleDisconnectedMessage>(bleDisconnectedSubscriptionToken);

            // Cancelling here ends the DTMF poll loop at its next check or delay.
            dtmfTokenSource?.Cancel();

            if (device.DeviceInfo.ProductInfo.Id == SL6.ID)
            {
                callingInterfaceTokenSource?.Cancel();
            }

            isRunning = false;
        }

        private async Task ExitModeAsync(CancellationToken cancellationToken)
        {
            var exitModeCommand = config.CreateExitModeCommand.Invoke();
            await comIf.SendReceive(exitModeCommand, cancellationToken);
        }

        public async Task AbortAlarmAsync(CancellationToken cancellationToken)
        {
            var abortCommand = config.CreateAbortAlarmCommand.Invoke();
            await comIf.SendReceive(abortCommand, cancellationToken);
        }

        public async Task ClearActiveAlarmAsync(CancellationToken cancellationToken)
        {
            var clearActiveAlarmCommand = config.CreateClearActiveAlarmCommand.Invoke();
            await comIf.SendReceive(clearActiveAlarmCommand, cancellationToken);
        }

        public async Task SimulateAlarmAsync(Alarm alarm, string number, CallingInterface callingInterface, CancellationToken cancellationToken)
        {
            var command = config.CreateSimulateAlarmCommand.Invoke(alarm.Value, number, callingInterface);
            await comIf.SendReceive(command, cancellationToken);
        }

        /// <summary>
        /// In Poller mode each pass requests queued DTMF data, refreshes calling interfaces on SL6
        /// devices, then waits PollInterval milliseconds. Cancelling dtmfTokenSource during the
        /// delay raises a cancellation exception that ends the loop quietly.
        /// </summary>
        private async void PollDtmfMonitorData()
        {
            if (device.DeviceInfo.ProductInfo.Id == SL6.ID)
            {
                // Replaces any earlier calling-interface token source, which cancels a
                // PollAvailableInterfaces loop that may still be running.
                callingInterfaceTokenSource?.Cancel();
                callingInterfaceTokenSource?.Dispose();
                callingInterfaceTokenSource = new CancellationTokenSource();
            }

            try
            {
                while (!dtmfTokenSource.IsCancellationRequested)
                {
                    // Each request gets its own 1-second timeout, separate from the loop token.
                    // A request timeout is skipped and polling continues. The catch blocks sit
                    // outside the loop, so any other error here ends polling.
                    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(1));

                    try
                    {
                        await RequestDtmfData(cts.Token);
                    }
                    catch (OperationCanceledException) when (!dtmfTokenSource.IsCancellationRequested)
                    {
                        // SKIP
                    }

                    if (device.DeviceInfo.ProductInfo.Id == SL6.ID)
                    {
                        await UpdateCallingInterfaces();
                    }

                    await Task.Delay(config.PollInterval.Value, dtmfTokenSource.Token);
                }
            }
            catch (TaskCanceledException)
            {
                // SKIP
            }
            catch (OperationCanceledException)
            {
                // SKIP
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to poll DTMF-monitor");
            }
        }

        /// <summary>
        /// Listener-mode loop for SL6 devices: refreshes calling interfaces every
        /// PollInterfaceInterval milliseconds until callingInterfaceTokenSource is cancelled.
        /// </summary>
        private async void PollAvailableInterfaces()
        {
            callingInterfaceTokenSource?.Cancel();
            callingInterfaceTokenSource?.Dispose();
            callingInterfaceTokenSource = new CancellationTokenSource();

            // The status command factory is invoked once just to check that it produces a command;
            // when it returns null, no loop starts.
            if (config.CreateReadMainUnitStatus.Invoke() != null)
            {
                try
                {
                    while (!callingInterfaceTokenSource.IsCancellationRequested)
                    {
                        await UpdateCallingInterfaces();

                        // PollInterfaceInterval must be set. If it is null, reading Value throws,
                        // which the general catch logs before the loop ends.
                        await Task.Delay(config.PollInterfaceInterval.Value, callingInterfaceTokenSource.Token);
                    }
                }
                catch (TaskCanceledException)
                {
                    // SKIP
                }
                catch (OperationCanceledException)
                {
                    // SKIP
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Failed to poll calling interfaces");
                }
            }
        }

        /// <summary>
        /// Timeouts and errors are swallowed here, so a failed read leaves the list unchanged and
        /// the calling loop carries on.
        /// </summary>
        private async Task UpdateCallingInterfaces()
        {
            var command = config.CreateReadMainUnitStatus.Invoke();

            try
            {
                var cts = new CancellationTokenSource(TimeSpan.FromSeconds(1));

                await comIf.SendReceive(command, cts.Token);

                // The list is only rebuilt when a response arrived, so a missing reply keeps the
                // previous interfaces.
                if (command.Response != null)
                {
                    var responseData = command.Response.ReceivedMessage.Data;

                    CallingInterfaces.Clear();
                    CallingInterfaces.Add(CallingInterface.Auto);

                    // Bits of the fifth response byte select the interfaces. For example, 0x18
                    // yields Auto, Gsm and Pstn, 0x10 yields Auto and Gsm, and 0x00 yields Auto
                    // alone.
                    if (Convert.ToBoolean(responseData[4] & 0x10))
                    {
                        CallingInterfaces.Add(CallingInterface.Gsm);
                    }

                    if (Convert.ToBoolean(responseData[4] & 0x08))
                    {
                        CallingInterfaces.Add(CallingInterface.Pstn);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // SKIP
            }
            catch (OperationCanceledException)
            {
                // SKIP
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to poll calling interfaces");
            }
        }

        private async Task RequestDtmfData(CancellationToken cancellationToken)
        {
            var command = config.CreatePollQueueCommand.Invoke();
            await comIf.SendReceive(command, cancellationToken);

            // Each queued item raises the event once, in the order the response lists them.
            foreach (var queueItem in command.GetResponse().DtmfMonitorDataList)
            {
                OnDtmfMonitorData.Invoke(this, queueItem);
            }
        }

        public void Dispose()
        {
            dtmfTokenSource?.Cancel();
            dtmfTokenSource?.Dispose();

            // The calling-interface token source is only cancelled and disposed for SL6 devices.
            if (device.DeviceInfo.ProductInfo.Id == SL6.ID)
            {
                callingInterfaceTokenSource?.Cancel();
                callingInterfaceTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// Cancels the shared tokens so the poll loops end; a later StopAsync then skips the abort,
        /// clear and exit commands.
        /// </summary>
        private void ComIf_Disconnected(object sender, BleDisconnectedMessage msg)
        {
            dtmfTokenSource?.Cancel();

            if (device.DeviceInfo.ProductInfo.Id == SL6.ID)
            {
                callingInterfaceTokenSource?.Cancel();
            }
        }
    }
}
