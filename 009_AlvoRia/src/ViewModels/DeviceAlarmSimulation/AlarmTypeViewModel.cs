/*
 * Runs the simulation of one alarm when its row's button is clicked. A click first raises
 * ItemPressed. For a callback alarm it then prompts for a phone number. It hands the alarm, that
 * number (null otherwise) and the current CallingInterface to the alarm simulator service. On
 * success DtmfMonitorText takes the alarm's name and raises a change notification. On failure the
 * error is logged and its message shown as a toast.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Services.AlarmSimulator;
using AlvoRia.Services.UserDialogs;
using static AlvoRia.Products.CommonSerialDataCommands.SimulateAlarmCommand;

namespace AlvoRia.ViewModels.DeviceAlarmSimulation
{
    /// <summary>
    /// One alarm the device can simulate. A callback alarm asks for the number to call back.
    /// </summary>
    public class AlarmTypeViewModel : INotifyPropertyChanged
    {
        private readonly IUserDialogs userDialogs;
        private readonly IAlarmSimulatorService alarmSimService;
        private readonly ILocalizer localizer;
        private readonly ILogger logger;
        /// <summary>
        /// Backing field of DtmfMonitorText; it stays null until the first simulation succeeds.
        /// </summary>
        private string dtmfMonitorText;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ItemPressed;

        public string Name { get; }
        public Alarm Alarm { get; }
        public bool IsCallback { get; }
        /// <summary>
        /// Read at each click, so a change made from outside applies to the next simulation.
        /// </summary>
        public CallingInterface CallingInterface { get; set; }

        /// <summary>
        /// What the last simulation of this alarm reported.
        /// </summary>
        public string DtmfMonitorText
        {
            get => dtmfMonitorText;
            private set
            {
                dtmfMonitorText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DtmfMonitorText)));
            }
        }

        public AlarmTypeViewModel(string name, Alarm alarm, bool isCallback, IUserDialogs userDialogs, IAlarmSimulatorService alarmSimService, ILocalizer localizer, ILogger logger)
        {
            Name = name;
            Alarm = alarm;
            IsCallback = isCallback;
            this.userDialogs = userDialogs;
            this.alarmSimService = alarmSimService;
            this.localizer = localizer;
            this.logger = logger;
        }

        public async void SimulateAlarmButtonClicked(int position)
        {
            // Raised before any prompt, so listeners see the press even when the user then cancels
            // the number dialog.
            ItemPressed?.Invoke(this, EventArgs.Empty);
            string number = null;
            if (IsCallback)
            {
                var result = await userDialogs.PromptAsync(new PromptConfig
                {
                    Title = Name,
                    Message = localizer["CALLBACK"],
                    InputType = InputType.Phone
                });
                // Cancelling the prompt ends the click without any simulation.
                if (!result.Ok)
                {
                    return;
                }
                number = result.Text;
            }

            try
            {
                await alarmSimService.SimulateAlarmAsync(Alarm, number, CallingInterface, CancellationToken.None);
                // The text is replaced, not appended, so it holds only the latest successful
                // simulation's name followed by a line break.
                DtmfMonitorText = Name + Environment.NewLine;
            }
            catch (Exception e)
            {
                // Any failure of the simulator call ends here; DtmfMonitorText keeps the text of
                // the previous success.
                logger.LogError(e);
                userDialogs.ErrorToast(e.Message);
            }
        }
    }
}
