/*
 * Runs the alarm simulation screen: it builds one AlarmTypeViewModel per alarm the simulator
 * service reports, forwards their presses and monitor text upward, and lets the user pick the
 * calling interface that every item then uses. OnPrepare sets the interface, starts the simulator
 * service and checks the main unit status in the background, then subscribes to DTMF monitor data.
 * OnStopping removes that subscription and OnPop stops the service. DtmfMonitorText is the shared
 * log that item changes, DTMF traffic, abort progress and abort errors all append to.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System;
using AlvoRia.Services.AlarmSimulator;
using AlvoRia.ViewModels.DeviceAlarmSimulation;
using AlvoRia.Models.AlarmSimulator;
using System.Runtime.CompilerServices;
using AlvoRia.Models;
using System.Collections.Generic;
using Acr.UserDialogs;
using AlvoRia.Extensions;
using AlvoRia.ComInterfaces;
using static AlvoRia.Products.CommonSerialDataCommands.SimulateAlarmCommand;
using AlvoRia.Services.Navigation;
using Microsoft.Extensions.Logging;
using ValviMex.Logging.AppCenter;

namespace AlvoRia.ViewModels
{
    [ViewModelPresentation(PrimaryTextKey = "SIMULATE_ALARMS",
        SubTextKey = "SIMULATE_ALARMS_DESCRIPTION",
        Image = "ic_feature_alarm")]
    public class SimulateTestAlarmViewModel : ViewModel
    {
        public event EventHandler ItemPressed;
        private string dtmfMonitorText;
        private CallingInterface callingInterface;

        public string DtmfMonitorText
        {
            get => dtmfMonitorText;
            set => SetProperty(ref dtmfMonitorText, value);
        }

        public CallingInterface CallingInterface
        {
            get => callingInterface;
            set
            {
                SetProperty(ref callingInterface, value);
            }
        }

        /// <summary>
        /// The localizer key is the enum name in upper case, so Gsm looks up "GSM".
        /// </summary>
        public string CallingInterfaceLabel => localizer[CallingInterface.ToString().ToUpper()];

        /// <summary>
        /// Filled once in the constructor; the same list and item instances are used by the event
        /// wiring, SimulateAlarm and every interface change.
        /// </summary>
        public List<AlarmTypeViewModel> AlarmItems;

        private IAlarmSimulatorService alarmSimService;
        private IUserDialogs userDialogs;
        private ValviMex.Localization.ILocalizer localizer;
        private Microsoft.Extensions.Logging.ILogger logger;
        private IComIf comIf;
        private AlarmSimConfig config;

        public bool CanSelectCallingInterface => alarmSimService.CanSelectCallingInterface;

        public string SelectInterfaceButtonText => localizer["SELECT_CALLING_INTERFACE"];

        /// <summary>
        /// Items must exist before SetPropertyChangedEventHandlers runs, because it only wires the
        /// items already in AlarmItems.
        /// </summary>
        public SimulateTestAlarmViewModel(IAlarmSimulatorService alarmSimService, IUserDialogs userDialogs, ValviMex.Localization.ILocalizer localizer, Microsoft.Extensions.Logging.ILogger logger, IComIf comIf, AlarmSimConfig config)
        {
            this.userDialogs = userDialogs;
            this.alarmSimService = alarmSimService;
            this.localizer = localizer;
            this.logger = logger;
            this.config = config;
            this.comIf = comIf;
            Title = localizer["SIMULATE_ALARMS"];
            DtmfMonitorText = "";
            InitAlarmItems();
            SetPropertyChangedEventHandlers();
        }

        /// <summary>
        /// The item's position in AlarmItems is passed on. An item not in the list gives IndexOf
        /// -1, and the indexer then throws ArgumentOutOfRangeException.
        /// </summary>
        public void SimulateAlarm(AlarmTypeViewModel alarmTypeViewModel)
        {
            var pos = AlarmItems.IndexOf(alarmTypeViewModel);
            AlarmItems[pos].SimulateAlarmButtonClicked(pos);
        }

        private void InitAlarmItems()
        {
            // An item is flagged when its enum value carries CallbackEnumAttribute; the display
            // text is resolved through the localizer at build time.
            AlarmItems = alarmSimService.Alarms.Select(a => new AlarmTypeViewModel(localizer[a.Display], a, a.Value.HasAttribute<CallbackEnumAttribute>(), userDialogs, alarmSimService, localizer, logger)).ToList();
        }

        private void SetPropertyChangedEventHandlers()
        {
            foreach (var item in AlarmItems)
            {
                // Only items that implement INotifyPropertyChanged are wired, and that includes
                // their ItemPressed subscription.
                if (item is INotifyPropertyChanged notification)
                {
                    notification.PropertyChanged += NotifyPropertyChanged_PropertyChanged;
                    item.ItemPressed += Item_ItemPressed;
                }
            }
        }

        private void Item_ItemPressed(object sender, EventArgs e)
        {
            // Re-raised with this view model as sender, so listeners cannot tell which item was
            // pressed.
            ItemPressed?.Invoke(this, EventArgs.Empty);
        }

        private void NotifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is AlarmTypeViewModel item)
            {
                // Any property change on an item appends that item's whole DtmfMonitorText,
                // whichever property changed, so text the item already held can appear here more
                // than once.
                DtmfMonitorText += item.DtmfMonitorText;
            }
        }

        protected override void OnPrepare()
        {
            // Without interface selection the value is the enum cast of -1; it is still copied to
            // every item below.
            CallingInterface = alarmSimService.CanSelectCallingInterface ? CallingInterface.Auto : (CallingInterface)(-1);

            AlarmItems.ForEach(item =>
            {
                item.CallingInterface = CallingInterface;
            });
            // Runs off the calling thread so the screen is not held by service start-up.
            // Cancellation is silenced here, and any other error is only logged.
            Task.Run(async () =>
            {
                try
                {
                    await alarmSimService.StartAsync();
                    var command = config.CreateReadMainUnitStatus();
                    await CheckInterfaceNetStatus(command);
                }
                catch (TaskCanceledException)
                {

                }
                catch (Exception ex)
                {
                    logger.LogError(ex);
                }
            });

            // Subscribed on every prepare and removed in OnStopping; those two calls are expected
            // to come in pairs.
            alarmSimService.OnDtmfMonitorData += AlarmSimService_OnDtmfMonitorData;
        }

        /// <summary>
        /// Sends the status command and waits for it with a one-second timeout. When the response
        /// data has the bit with value 4 of its fourth byte clear, an alert is shown. A missing
        /// response or null data shows nothing, and a timeout or cancellation is silently ignored.
        /// </summary>
        private async Task CheckInterfaceNetStatus(SerialDataCommand command)
        {
            try
            {
                var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(1));
                await comIf.SendReceive(command, cts.Token);
                if (command.Response != null)
                {
                    var data = command.Response.ReceivedMessage.Data;
                    if (data != null && !Convert.ToBoolean(data[3] & 4U))
                        await userDialogs.AlertAsync(localizer["INTERFACE_NET_NOT_AVAILABLE_DESCRIPTION"], localizer["INTERFACE_NET_NOT_AVAILABLE_TITLE"]);
                }
            }
            catch (TaskCanceledException)
            {

            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to get main unit status at simulate alarm view model initialization");
            }
        }

        /// <summary>
        /// async void, so nothing awaits the stop. Errors other than cancellation are only logged.
        /// </summary>
        protected override async void OnPop()
        {
            try
            {
                await alarmSimService.StopAsync();
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception ex)
            {
                logger.LogError(ex);
            }
        }

        protected override void OnStopping()
        {
            base.OnStopping();
            alarmSimService.OnDtmfMonitorData -= AlarmSimService_OnDtmfMonitorData;
        }

        public async Task AbortButtonClicked()
        {
            try
            {
                // The log is cleared only after both abort steps succeed; on failure the error
                // text is appended instead.
                await AbortAlarm();
                DtmfMonitorText = "";
            }
            catch (TaskCanceledException)
            {

            }
            catch (Exception ex)
            {
                DtmfMonitorText = DtmfMonitorText + "Failed to abort alarm: " + ex.Message;
                logger.LogError(ex);
            }
        }

        /// <summary>
        /// Starts as NewLine so the first RX or TX entry always gets its prefix.
        /// </summary>
        private DtmfMonitorData.ResponseType lastCharType = DtmfMonitorData.ResponseType.NewLine;
        private void AlarmSimService_OnDtmfMonitorData(object sender, DtmfMonitorData dtmfMonitorData)
        {
            // A new line with a prefix starts only when the direction changes. For example, Rx,
            // Rx, Tx gives a new line with "RX: " and both Rx texts, then a new line with "TX: "
            // and the Tx text. Other types add no prefix.
            if (dtmfMonitorData.Type != lastCharType)
            {
                if (dtmfMonitorData.Type == DtmfMonitorData.ResponseType.DtmfRxCharacter)
                {
                    DtmfMonitorText += Environment.NewLine + "RX: ";
                }
                else if (dtmfMonitorData.Type == DtmfMonitorData.ResponseType.DtmfTxCharacter)
                {
                    DtmfMonitorText += Environment.NewLine + "TX: ";
                }
            }

            DtmfMonitorText += dtmfMonitorData.ToString();
            lastCharType = dtmfMonitorData.Type;
        }

        private async Task AbortAlarm()
        {
            DtmfMonitorText += localizer["ABORTING_ALARM"] + Environment.NewLine;
            // The active alarm is cleared only after the abort completes, and neither call can be
            // cancelled.
            await alarmSimService.AbortAlarmAsync(System.Threading.CancellationToken.None);
            await alarmSimService.ClearActiveAlarmAsync(System.Threading.CancellationToken.None);
        }

        public void SelectCallingInterfaceButtonClicked()
        {
            // Auto is always offered. Pstn and Gsm are offered only when the service lists them,
            // and any other listed value is skipped. Each handler checks the list again at
            // selection time, and a valid choice is copied to every alarm item.
            var actionSheetConfig = new ActionSheetConfig();
            actionSheetConfig.Options.Add(new ActionSheetOption(localizer["AUTO"], async () =>
            {
                if (!alarmSimService.CallingInterfaces.Contains(CallingInterface.Auto))
                    await userDialogs.AlertAsync(localizer["CALLING_INTERFACE_NOT_AVAILABLE"]);
                else
                {
                    CallingInterface = CallingInterface.Auto;
                    AlarmItems.ForEach(item =>
                    {
                        item.CallingInterface = CallingInterface;
                    });
                }
            }));
            alarmSimService.CallingInterfaces.ForEach(item =>
            {
                switch(item)
                {
                    case CallingInterface.Pstn:
                        actionSheetConfig.Options.Add(new ActionSheetOption(localizer["PSTN"], async () =>
                        {
                            if(!alarmSimService.CallingInterfaces.Contains(CallingInterface.Pstn))
                                await userDialogs.AlertAsync(localizer["CALLING_INTERFACE_NOT_AVAILABLE"]);
                            else
                            {
                                CallingInterface = CallingInterface.Pstn;
                                AlarmItems.ForEach(item =>
                                {
                                    item.CallingInterface = CallingInterface;
                                });
                            }
                        }));
                        break;
                    
                    case CallingInterface.Gsm:
                        actionSheetConfig.Options.Add(new ActionSheetOption(localizer["GSM"], async () =>
                        {
                            if (!alarmSimService.CallingInterfaces.Contains(CallingInterface.Gsm))
                                await userDialogs.AlertAsync(localizer["CALLING_INTERFACE_NOT_AVAILABLE"]);
                            else
                            {
                                CallingInterface = CallingInterface.Gsm;
                                AlarmItems.ForEach(item =>
                                {
                                    item.CallingInterface = CallingInterface;
                                });
                            }
                        }));
                        break;
                }
            });

            // The sheet is shown without being awaited. The option callbacks run later and read
            // the state current at that time.
            userDialogs.ActionSheet(actionSheetConfig);
        }
    }
}
