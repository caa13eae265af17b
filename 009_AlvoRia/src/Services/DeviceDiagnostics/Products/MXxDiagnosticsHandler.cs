/*
 * Runs device diagnostics for five product types: it builds a list of output, input and action
 * items, and while active it polls the main unit status and passes each response to every item.
 * The calls must come in order. Initialize builds the item list once. StartAsync publishes a
 * keep-alive start, enters test mode, then starts a background loop that reads the status every
 * 1.5 seconds. StopAsync cancels that loop, publishes a keep-alive stop and leaves test mode. A
 * phony communication interface skips all polling, and the mic/speaker check then shows a fixed OK
 * result.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Extensions;
using AlvoRia.Messages;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Services.DeviceDiagnostics.Items;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceDiagnostics.Products
{
    /// <summary>
    /// A single handler class serves all five product types. The only per-product branching in this
    /// class is the MX3 check in GetMainUnitItems.
    /// </summary>
    [ContextResolution(typeof(IDeviceDiagnosticsHandler), typeof(MX3))]
    [ContextResolution(typeof(IDeviceDiagnosticsHandler), typeof(MX3Plus))]
    [ContextResolution(typeof(IDeviceDiagnosticsHandler), typeof(MX2))]
    [ContextResolution(typeof(IDeviceDiagnosticsHandler), typeof(SL1))]
    [ContextResolution(typeof(IDeviceDiagnosticsHandler), typeof(SL2))]
    public class MXxDiagnosticsHandler : IDeviceDiagnosticsHandler, IDisposable
    {        
        /// <summary>
        /// Exposed read-only through Items. Its contents are replaced only by
        /// PopulateMainUnitItems, and each poll response is pushed to every entry.
        /// </summary>
        List<IDeviceDiagnosticsItem> items;
        IComIf comIf;
        ILogger logger;
        ILocalizer localizer;
        IUserDialogs userDialogs;
        IProduct product;
        DeviceDiagnosticsConfig config;
        IMessengerHub messengerHub;

        /// <summary>
        /// Controls the polling loop. ShowMainUnitDataAsync replaces it on each start, and
        /// StopAsync cancels it.
        /// </summary>
        CancellationTokenSource mainUnitCancellationTokenSource;
        bool isInitialized;
        /// <summary>
        /// Has a count of 1, so at most one status request runs at a time.
        /// </summary>
        private SemaphoreSlim mutex;

        public IReadOnlyList<IDeviceDiagnosticsItem> Items { get { return items; } }
        public event EventHandler? PrepareClearAll;
        /// <summary>
        /// These events start with empty handlers, so they can be raised without null checks.
        /// PrepareClearAll has no default and is raised with a null-conditional call instead.
        /// </summary>
        public event EventHandler<int> ItemDeleted = (a, b) => {};
        public event EventHandler<int> ItemAdded = (a, b) => {};
        public event EventHandler ItemsUpdated = (a, b) => {};

        public MXxDiagnosticsHandler(
            IComIf comIf,
            ILogger logger,
            ILocalizer localizer,
            IUserDialogs userDialogs,
            IProduct product,
            DeviceDiagnosticsConfig config,
            IMessengerHub messengerHub)
        {
            this.comIf = comIf;
            this.logger = logger;
            this.config = config;
            this.messengerHub = messengerHub;            
            this.localizer = localizer;
            this.userDialogs = userDialogs;
            this.product = product;
            items = new List<IDeviceDiagnosticsItem>();
            isInitialized = false;
            mainUnitCancellationTokenSource = new CancellationTokenSource();
            mutex = new SemaphoreSlim(1);
        }
        
        public void Initialize()
        {
            // The flag is set before the list is populated, so a second call never rebuilds the
            // list, even if the first population threw.
            if (isInitialized) return;
            isInitialized = true;

            PopulateMainUnitItems();
        }

        void PopulateMainUnitItems()
        {
            // Clearing first raises PrepareClearAll, so listeners can release anything tied to the
            // old items before the list empties.
            ClearAllItems();
            GetMainUnitItems().ForEach(item =>
            {
                items.Add(item as IDeviceDiagnosticsItem);
            });
        }        

        void ShowMainUnitDataAsync()
        {
            // Each start gets a fresh token source. Without it, a token already cancelled by an
            // earlier StopAsync would end the new loop at once.
            mainUnitCancellationTokenSource.Dispose();
            mainUnitCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = mainUnitCancellationTokenSource.Token;

            // Listeners are told about the item list before the first status response arrives.
            ItemsUpdated(this, EventArgs.Empty);

            // Start async fetch cycle task
            UpdateStatusTask(cancellationToken);
        }

        /// <summary>
        /// Builds 10 items for an MX3: 4 outputs, 4 inputs and 2 actions. Every other product gets
        /// 7 items, because it has no second and third output and no second LMS input.
        /// </summary>
        List<object> GetMainUnitItems()
        {
            var items = new List<object>();

            items.Add(new OutputItem("[PICTOGRAM_YELLOW]", "ic_pictogram_bell", (int)MX3Commands.MainUnitStatusByte.PictogramYellow, 2, 0, new OutputMessageProvider(), comIf));
            items.Add(new OutputItem("[PICTOGRAM_GREEN]", "ic_pictogram_com", (int)MX3Commands.MainUnitStatusByte.PictogramGreen, 2, 1, new OutputMessageProvider(), comIf));
            if (product.DeviceInfo.ProductInfo.Id == MX3.ID)
            {
                items.Add(new OutputItem("[OUTPUT] 1", "ic_output", (int)MX3Commands.MainUnitStatusByte.OutputOne, 2, 2, new OutputMessageProvider(), comIf));
                items.Add(new OutputItem("[OUTPUT] 2", "ic_output", (int)MX3Commands.MainUnitStatusByte.OutputTwo, 2, 3, new OutputMessageProvider(), comIf));
            }

            items.Add(new InputItem("[EMG_INPUT]", "ic_input", (int)MX3Commands.MainUnitStatusByte.AlarmButtonInput, 2));
            items.Add(new InputItem("[LMS_INPUT_ONE]", "ic_input", (int)MX3Commands.MainUnitStatusByte.LMSInputOne, 2));
            if (product.DeviceInfo.ProductInfo.Id == MX3.ID)
            {
                items.Add(new InputItem("[LMS_INPUT_TWO]", "ic_input", (int)MX3Commands.MainUnitStatusByte.LMSInputTwo, 2));
            }
            items.Add(new InputItem("[ALARM_ONGOING]", "ic_alarm", (int)MX3Commands.MainUnitStatusByte.ActiveAlarm, 2));

            // Each action item wraps a handler method, so running the action calls that method
            // with the item's cancellation token.
            items.Add(new ActionItem("[CLEAR_ACTIVE_ALARM]", new CancellableActionItemProvider(ClearActiveAlarm)));
            items.Add(new ActionItem("[MIC_SPEAKER_CHECK]", new CancellableActionItemProvider(MicSpeakerCheck)));

            return items;
        }
        
        public Task EnterTestMode(CancellationToken cancellationToken)
        {
            // The returned task completes when the device exchange completes. StartAsync awaits it
            // before polling begins.
            var command = MX3Commands.TestFunctionModeLogin();
            return comIf.SendReceive(command, cancellationToken);
        }

        public Task ExitTestMode(CancellationToken cancellationToken)
        {
            var command = MX3Commands.TestFunctionModeLogout();
            return comIf.SendReceive(command, cancellationToken);
        }

        public Task ClearActiveAlarm(CancellationToken cancellationToken)
        {
            var command = MX3Commands.ClearActiveAlarm();
            return comIf.SendReceive(command, cancellationToken);
        }

        async Task GetMainUnitStatus(CancellationToken cancellationToken)
        {
            // Returns early for a phony interface. When no response arrives, the items are left
            // unchanged for this cycle.
            if (comIf.IsPhony) return;
            var command = MX3Commands.ReadMainUnitStatus();
            await comIf.SendReceive(command, cancellationToken);
            if (command.Response != null)
            {
                ParseMainUnitStatusResponse(command.Response.ReceivedMessage);
            }
        }

        public async Task MicSpeakerCheck(CancellationToken cancellationToken)
        {
            if (comIf.IsPhony)
            { 
                // On a phony interface a fixed OK result is shown instead of talking to the
                // device.
                await userDialogs.AlertAsync(localizer["OK"], localizer["TEST_RESULT"]);
                return;    
            }

            try
            {
                using (userDialogs.Loading())
                {
                    var command = MX3Commands.MicSpeakerCheck();
                    await comIf.SendReceive(command, cancellationToken);

                    // The third data byte of the response is read as the check result and shown
                    // through its display key.
                    var result = (MX3Commands.MicSpeakerCheckResult)command.Response.ReceivedMessage.Data[2];
                    await userDialogs.AlertAsync(localizer[result.GetDisplayKey()], localizer["TEST_RESULT"]);
                }
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception e)
            {
                // Errors other than cancellation are logged and shown to the user with the
                // exception message.
                logger.LogError(e);
                await userDialogs.AlertAsync(e.Message, localizer["COMMUNICATION_ERROR"]);
            }
        }
        
        void ParseMainUnitStatusResponse(SlProtocolMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            // Both checks throw outside the try block. The exception reaches the polling loop's
            // catch, which sits outside the while loop, so a bad or null message ends polling
            // after the mutex is released.
            if (message.Data[1] < 1) throw new ArgumentOutOfRangeException(nameof(message), $"Expected a message length of 1, actual: {message.Data[1]}");            

            try
            {
                // Every item receives the whole message and reads its own status byte. If one item
                // throws, ForEach stops there, so the items after it miss this update until the
                // next cycle.
                items.ForEach(item =>
                {
                    item.OnValueUpdated(message);
                });
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }
        }

        void UpdateStatusTask(CancellationToken cancellationToken)
        {
            // No loop is started for a phony interface.
            if (comIf.IsPhony) return;

            // Fire-and-forget loop: take the mutex, poll once, release it, then wait 1500 ms.
            // Cancelling during the mutex wait or the delay throws, and that exception is caught
            // and logged below. That is the normal way the loop ends.
            Task.Run(async () =>
            {
                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        await mutex.WaitAsync(cancellationToken);

                        try
                        {
                            await GetMainUnitStatus(cancellationToken);
                        }
                        finally
                        {
                            // Released in finally, so a failed poll does not leave the mutex held
                            // and block the next cycle.
                            mutex.Release();
                        }

                        // Time in between cycles
                        await Task.Delay(TimeSpan.FromMilliseconds(1500), cancellationToken);
                    }
                }
                catch(Exception e)
                {
                    logger.LogError(e);
                }
            }, cancellationToken);
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            // Cancelling ends the loop at its next mutex wait, delay or cancellable request.
            mainUnitCancellationTokenSource?.Cancel();

            // Stop keep-alive poll
            messengerHub.PublishAsync(this, new KeepAliveStopMessage());

            // Disable test function
            await ExitTestMode(cancellationToken);
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // Start keep-alive poll
            messengerHub.PublishAsync(this, new KeepAliveStartMessage(comIf, config.KeepAliveConfig));

            // Enable test function
            await EnterTestMode(cancellationToken);

            // Show main unit data
            ShowMainUnitDataAsync();
        }

        public void Dispose()
        {
            // Disposes only the current polling token source.
            mainUnitCancellationTokenSource?.Dispose();
        }

        public bool Pop()
        {
            // Always returns true.
            return true;
        }

        /// <summary>
        /// This method shall clear all items and remove all related instances which are not disposed yet.
        /// </summary>
        private void ClearAllItems()
        {
            // Store all models which shall be removed
            PrepareClearAll?.Invoke(this, EventArgs.Empty);

            // Clear all items
            if (items != null)
            {
                // Listeners are told the list is now empty.
                items.Clear();
                ItemsUpdated(this, EventArgs.Empty);
            }
        }

        class OutputMessageProvider : ISetOutputMessageProvider
        {
            public SerialDataCommand CreateSetOutputMessage(int outputId, bool value)
            {
                // The item's integer output id is cast to the test-function output enum to build
                // the control command.
                return MX3Commands.MainUnitOutputControl((MX3Commands.TestFunctionOutputs)outputId, value);
            }
        }        

        /// <summary>
        /// Adapts a cancellable method to an action item. A TaskCanceledException from the wrapped
        /// method is swallowed, so cancelling an action completes quietly.
        /// </summary>
        class CancellableActionItemProvider : IActionItemProvider
        {
            Func<CancellationToken, Task> func;
            public CancellableActionItemProvider(Func<CancellationToken,Task> func)
            {
                this.func = func;
            }

            public async Task PerformAction(CancellationToken cancellationToken)
            {
                try
                {
                    await func(cancellationToken);
                }
                catch(TaskCanceledException)
                {
                    return;
                }
            }

            public Task PerformAction(NetworkItem networkItem, CancellationToken cancellationToken)
            {
                // The network-item overload ignores its arguments and does not call the wrapped
                // method. It returns a completed task.
                return Task.FromResult(true);
            }
        }
    }
}
