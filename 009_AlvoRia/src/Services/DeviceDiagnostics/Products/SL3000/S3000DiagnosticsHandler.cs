/*
 * Builds and drives the diagnostics screen for the S3000 product. Initialize fills a fixed list of
 * headers, inputs, outputs and actions once. StartAsync starts a keep-alive, logs into test
 * function mode and launches a loop that reads the main unit status every 1.5 seconds and passes
 * each response to every item, which decodes its own bits. Output and action items send their own
 * commands through the same IComIf, while the poll loop holds a one-slot semaphore around each
 * status read. StopAsync cancels the loop, stops the keep-alive and logs out of test mode.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Extensions;
using AlvoRia.Messages;
using AlvoRia.Models.DeviceDiagnostics;
using AlvoRia.Models.DeviceDiagnostics.Products.Sl6;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Services.DeviceDiagnostics.Items;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceDiagnostics.Products.SL3000
{
    [ContextResolution(typeof(IDeviceDiagnosticsHandler), typeof(AlvoRia.Products.S3000))]
    public class S3000DiagnosticsHandler : IDeviceDiagnosticsHandler, IDisposable
    {
        /// <summary>
        /// Maps an item's output id to the S3000 output enum; the ids given in GetMainUnitItems, 0
        /// to 5, are cast directly.
        /// </summary>
        class OutputMessageProvider : ISetOutputMessageProvider
        {
            public SerialDataCommand CreateSetOutputMessage(int outputId, bool value) => S3000Commands.MainUnitOutputControl((S3000Commands.TestFunctionOutputs)outputId, value);
        }

        class CancellableActionItemProvider : IActionItemProvider
        {
            Func<CancellationToken, Task> func;

            public CancellableActionItemProvider(Func<CancellationToken, Task> func)
            {
                this.func = func;
            }

            /// <summary>
            /// A cancelled action ends quietly; any other exception reaches the caller of
            /// ActionItem.SetAction.
            /// </summary>
            public async Task PerformAction(CancellationToken cancellationToken)
            {
                try
                {
                    await func.Invoke(cancellationToken);
                }
                catch (TaskCanceledException) { }
            }

            /// <summary>
            /// The network-item overload does nothing and completes at once.
            /// </summary>
            public Task PerformAction(NetworkItem networkItem, CancellationToken cancellationToken) => Task.FromResult(true);
        }


        /// <summary>
        /// Passes a fixed vsId instead of the token, so the callback cannot observe cancellation.
        /// </summary>
        class ActionItemProvider : IActionItemProvider
        {
            int vsId;
            Func<int, Task> func;

            public ActionItemProvider(int vsId, Func<int, Task> func)
            {
                this.vsId = vsId;
                this.func = func;
            }

            public async Task PerformAction(CancellationToken cancellationToken)
            {
                try
                {
                    await func.Invoke(vsId);
                }
                catch (TaskCanceledException) { }
            }

            public Task PerformAction(NetworkItem networkItem, CancellationToken cancellationToken) => Task.FromResult(true);
        }



        public List<UnitStateProperty> BusStationStateProperties { get; set; }

        List<IDeviceDiagnosticsItem> items;
        public IReadOnlyList<IDeviceDiagnosticsItem> Items => items;

        public event EventHandler PrepareClearAll;
        /// <summary>
        /// Events with empty default handlers can be raised without a null check, as ItemsUpdated
        /// is below; PrepareClearAll has no default and is raised with ?.
        /// </summary>
        public event EventHandler<int> ItemDeleted = (a, b) => { };
        public event EventHandler<int> ItemAdded = (a, b) => { };
        public event EventHandler ItemsUpdated = (a, b) => { };


        IComIf comIf;
        IUserDialogs userDialogs;
        ILocalizer localizer;
        ILogger logger;
        DeviceDiagnosticsConfig config;
        IMessengerHub messengerHub;

        /// <summary>
        /// Token source for the current poll loop; it is replaced on each start and cancelled by
        /// StopAsync.
        /// </summary>
        CancellationTokenSource mainUnitCancellationTokenSource;
        bool isInitialized;
        /// <summary>
        /// Single-slot semaphore taken for each status read, so two reads never overlap.
        /// </summary>
        SemaphoreSlim mutex;

        public S3000DiagnosticsHandler(IComIf comIf, IUserDialogs userDialogs, ILocalizer localizer, ILogger logger, DeviceDiagnosticsConfig config, IMessengerHub messengerHub)
        {
            this.userDialogs = userDialogs;
            this.comIf = comIf;
            this.localizer = localizer;
            this.logger = logger;
            this.config = config;
            this.messengerHub = messengerHub;

            items = new List<IDeviceDiagnosticsItem>();
            isInitialized = false;
            mainUnitCancellationTokenSource = new CancellationTokenSource();

            mutex = new SemaphoreSlim(1);
        }


        public void Initialize()
        {
            // Repeat calls return early, so the list is built once per handler instance.
            if (isInitialized)
                return;

            isInitialized = true;
            PopulateMainUnitItems();
        }

        private void PopulateMainUnitItems()
        {
            // Listeners get PrepareClearAll and ItemsUpdated before the new items are added; no
            // ItemAdded is raised for them.
            ClearAllItems();
            // The as cast yields null for an object that is not an IDeviceDiagnosticsItem; every
            // entry built below is one.
            GetMainUnitItems().ForEach(item => items.Add(item as IDeviceDiagnosticsItem));
        }

        private void ShowMainUnitDataAsync()
        {
            // The previous source is disposed, not cancelled, and a fresh token is handed to the
            // new loop.
            mainUnitCancellationTokenSource.Dispose();
            mainUnitCancellationTokenSource = new CancellationTokenSource();

            var cancellationToken = mainUnitCancellationTokenSource.Token;

            ItemsUpdated(this, EventArgs.Empty);
            UpdateStatusTask(cancellationToken);
        }

        private List<object> GetMainUnitItems()
        {
            // OutputItem and InputItem take the mask before the byte index: the green pictogram
            // reads mask 128 in byte 2, and the relays read masks 1 and 2 in byte 3. The last
            // OutputItem number is the output id sent when switching.
            var itemList = new List<object>()
            {
                new HeaderItem("[I/O]"),
                new OutputItem("[RELAY] 1", "ic_relay", 1, 3, 2, new OutputMessageProvider(), comIf),
                new OutputItem("[RELAY] 2", "ic_relay", 2, 3, 3, new OutputMessageProvider(), comIf),
                new OutputItem("[PICTOGRAM_YELLOW]", "ic_pictogram_bell", 64, 2, 0, new OutputMessageProvider(), comIf),
                new OutputItem("[PICTOGRAM_GREEN]", "ic_pictogram_com", 128, 2, 1, new OutputMessageProvider(), comIf),
                new OutputItem("[EMERGENCY_BELL]", "ic_alert_active", 4, 3, 4, new OutputMessageProvider(), comIf),
                new OutputItem("[EMERGENCY_LIGHT]", "ic_highlight", 8, 3, 5, new OutputMessageProvider(), comIf),
                new InputItem("[EMG_INPUT]", "ic_input", 1, 2),
                new InputItem("[INPUT] 1", "ic_input", 2, 2),
                new InputItem("[INPUT] 2", "ic_input", 4, 2),

                new HeaderItem("[POWER]"),
                new InputItem("[MAINS_STATUS]", "ic_mains", 32, 2),
                new InputItem("[BATTERY_STATUS]", "ic_battery", 16, 2),
                new ActionItem("[TEST_THE_BATTERY]", new CancellableActionItemProvider(StartBatteryTest)),
                new ActionItem("[CLEAR_BATTERY_FAIL]", new CancellableActionItemProvider(ClearBatteryFail)),

                new HeaderItem("[INTERFACE]"),
                new InputItem("[INTERFACE_NET_AVAILABLE]", "ic_interface", 8, 2),
                new InputItem("ASU", "[ASU]", "ic_signal_cellular", (message, item) => {
                    // Data[4] is read directly rather than through a mask.
                    var asuRaw = message.Data[4];
                    var asuInt = 0;

                    // 0x63 and 0xff both show 0%. Below 30, the raw value is scaled by 3.4 and
                    // truncated, so 10 gives 34 and 29 gives 98. Any other value, from 30 up,
                    // shows 100. The item reads true whenever the percentage is above 0.
                    switch (asuRaw)
                    {
                        case 0x63:
                            asuInt = 0;
                            break;
                        case 0xff:
                            asuInt = 0;
                            break;
                        default:
                            if (asuRaw < 30)
                                asuInt = (int)(asuRaw * 3.4f);
                            else
                                asuInt = 100;
                            break;
                    }
                    item.Name = "[ASU]" + string.Format(": {0} ({1}%)", asuRaw, asuInt);
                    item.Value = asuInt > 0;
                }),

                new InputItem("[ALARM_ONGOING]", "ic_alarm", 16, 3),
                new ActionItem("[CLEAR_ACTIVE_ALARM]", new CancellableActionItemProvider(ClearActiveAlarm)),
                new ActionItem("[MIC_SPEAKER_CHECK]", new CancellableActionItemProvider(MicSpeakerCheck))
            };

            return itemList;
        }

        public Task EnterTestMode(CancellationToken cancellationToken)
        {
            // Each of these commands returns the SendReceive task directly, so failures and
            // cancellation reach the caller.
            return comIf.SendReceive(S3000Commands.TestFunctionModeLogin(), cancellationToken);
        }

        public Task ExitTestMode(CancellationToken cancellationToken)
        {
            return comIf.SendReceive(S3000Commands.TestFunctionModeLogout(), cancellationToken);
        }

        public Task StartBatteryTest(CancellationToken cancellationToken)
        {
            return comIf.SendReceive(S3000Commands.TestBattery(), cancellationToken);
        }

        public Task ClearBatteryFail(CancellationToken cancellationToken)
        {
            return comIf.SendReceive(S3000Commands.ClearBatteryFail(), cancellationToken);
        }

        public Task ClearActiveAlarm(CancellationToken cancellationToken)
        {
            return comIf.SendReceive(S3000Commands.ClearActiveAlarm(), cancellationToken);
        }

        public async Task MicSpeakerCheck(CancellationToken cancellationToken)
        {
            // In phony mode no command is sent and an OK result is shown.
            if (comIf.IsPhony)
            {
                await userDialogs.AlertAsync(localizer["OK"], localizer["TEST_RESULT"]);
                return;
            }

            try
            {
                using (userDialogs.Loading())
                {
                    var command = S3000Commands.MicSpeakerCheck();
                    await comIf.SendReceive(command, cancellationToken);

                    // The test result is the third data byte of the reply, cast to
                    // MicSpeakerCheckResult and shown by its localized display key.
                    var result = (S3000Commands.MicSpeakerCheckResult)command.Response.ReceivedMessage.Data[2];
                    await userDialogs.AlertAsync(localizer[result.GetDisplayKey()], localizer["TEST_RESULT"]);
                }
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception e)
            {
                // Any other failure is logged and shown to the user instead of being thrown.
                logger.LogError(e);
                await userDialogs.AlertAsync(e.Message, localizer["COMMUNICATION_ERROR"]);
            }
        }

        private async Task GetMainUnitStatus(CancellationToken cancellationToken)
        {
            if (comIf.IsPhony)
                return;
            var command = S3000Commands.ReadMainUnitStatus();

            await comIf.SendReceive(command, cancellationToken);

            // The status is parsed only when a response object exists; otherwise the items keep
            // their last values.
            if (command.Response != null)
                ParseMainUnitStatusResponse(command.Response.ReceivedMessage);
        }

        private void ParseMainUnitStatusResponse(SlProtocolMessage message)
        {
            if (message is null)
                throw new ArgumentNullException("message");

            // Rejects a response whose Data[1] is below 3 before any item indexes into it.
            if (message.Data[1] < 3)
                throw new ArgumentOutOfRangeException("message", string.Format("Expected a message length of 4, actual: {0}", message.Data[1]));

            try
            {
                // ForEach stops at the first item that throws and the exception is discarded, so
                // the items after it keep their old values for this cycle.
                items.ForEach(item => item.OnValueUpdated(message));
            }
            catch (Exception) { }
        }

        private void UpdateStatusTask(CancellationToken cancellationToken)
        {
            if (comIf.IsPhony)
                return;

            // Runs in the background and is not awaited.
            _ = Task.Run(async () =>
            {
                try
                {
                    // Cancellation surfaces as an exception from WaitAsync, SendReceive or Delay
                    // and is logged. Any other error also ends the loop, so polling stays stopped
                    // until the next StartAsync.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        await mutex.WaitAsync(cancellationToken);
                        try
                        {
                            await GetMainUnitStatus(cancellationToken);
                        }
                        finally
                        {
                            // The release is in finally, so a failed read does not leave the
                            // semaphore held.
                            mutex.Release();
                        }
                        await Task.Delay(TimeSpan.FromMilliseconds(1500), cancellationToken);
                    }
                }
                catch (Exception exception)
                {
                    logger.LogError(exception);
                }
            }, cancellationToken);
       }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            // Polling is cancelled first, then the keep-alive stop is published without awaiting,
            // then the logout is sent.
            mainUnitCancellationTokenSource?.Cancel();

            messengerHub.PublishAsync(this, new KeepAliveStopMessage());
            await ExitTestMode(cancellationToken);
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            messengerHub.PublishAsync(this, new KeepAliveStartMessage(comIf, config.KeepAliveConfig));
            // The keep-alive start is published without awaiting; if the login throws, the poll
            // loop is never started.
            await EnterTestMode(cancellationToken);

            ShowMainUnitDataAsync();
        }

        public void Dispose()
        {
            // Only disposes the token source and does not cancel the loop.
            mainUnitCancellationTokenSource?.Dispose();
        }

        public bool Pop()
        {
            // Always returns true.
            return true;
        }

        private void ClearAllItems()
        {
            PrepareClearAll?.Invoke(this, EventArgs.Empty);
            if (items != null)
            {
                items.Clear();
                ItemsUpdated(this, EventArgs.Empty);
            }
        }
    }
}
