/*
 * Drives the learning-trip screen through a state machine built on a position learning service. On
 * prepare it subscribes to the service's started, floor-learned, finished and cancelled events. It
 * then enters learn mode, prompting for a password when required, starts the service, and waits
 * until the service is ready before offering the start action. ExecuteStart, ExecuteCancel and
 * ExecuteReset are the user actions, and service events update State, Floor and UserFeedbackInfo
 * through SetProperty. Stopping the screen stops the service, exits learn mode, and disposes the
 * token source shared by the start, stop and ready-wait calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.Localization;
using AlvoRia.Localization.Constants;
using AlvoRia.Messages;
using AlvoRia.Services.DevicePositionLearning;
using AlvoRia.Services.ModeHandler;
using AlvoRia.ViewModels.Extensions.PasswordPrompt;

namespace AlvoRia.ViewModels
{
    [ViewModelPresentation(PrimaryTextKey = LocalizationKeys.LEARNING_TRIP, SubTextKey = LocalizationKeys.LEARNING_TRIP_DESCRIPTION, Image = "ic_feature_learning_trip")]
    public class DevicePositionLearningViewModel : ViewModel
    {
        /// <summary>
        /// Which step sets each state: PendingStableTemperature while waiting for the service to be
        /// ready, PendingUserInput once it is ready, Loading during a start or stop call, Running
        /// after a successful start, and Finished or Cancelled at the end.
        /// </summary>
        public enum LearnState
        {
            Uninitialized,
            PendingStableTemperature,
            PendingUserInput,
            Loading,
            Running,
            Finished,
            Cancelled,
            // The names the learning screen shows the states under.
            idle = Uninitialized,
            whole = PendingStableTemperature,
            ready = PendingUserInput,
            floor = Loading,
            scan = Running,
            move = Finished,
            floorwitherror = Cancelled
        }

        #region Fields
        /// <summary>
        /// The floor shown to the user, starting at 1.
        /// </summary>
        private int floor;
        private string userFeedbackInfo;
        private LearnState state;

        ILocalizer localizer;
        IDevicePositionLearningService learningService;
        IMessengerHub messengerHub;
        ILogger logger;
        IUserDialogs userDialogs;
        ILearnModeService learnModeHandler;
        ILoginModeService loginModeHandler;

        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Set when learn mode could not be entered, so that StartService does not start the
        /// learning service after the screen has been popped.
        /// </summary>
        private bool learnModeRefused;
        #endregion

        #region Properties
        public int Floor
        {
            get => floor;
            set => SetProperty(ref floor, value);
        }

        public string UserFeedbackInfo
        {
            get => userFeedbackInfo;
            set => SetProperty(ref userFeedbackInfo, value);
        }

        public LearnState State
        {
            get => state;
            set => SetProperty(ref state, value);
        }

        public string CurrentFloorText => localizer[LocalizationKeys.CURRENT_FLOOR];
        #endregion

        public string Title => localizer[LocalizationKeys.LEARNING_TRIP];

        public DevicePositionLearningViewModel(ILocalizer localizer, IDevicePositionLearningService learningService, IMessengerHub messengerHub, ILogger logger, IUserDialogs userDialogs, ILearnModeService learnModeHandler, ILoginModeService loginModeHandler)
        {
            this.localizer = localizer;
            this.learningService = learningService;
            this.messengerHub = messengerHub;
            this.logger = logger;
            this.userDialogs = userDialogs;
            this.learnModeHandler = learnModeHandler;
            this.loginModeHandler = loginModeHandler;

            cancellationTokenSource = new CancellationTokenSource();
            state = LearnState.Uninitialized;
        }

        protected override void OnPrepare()
        {
            learningService.Cancelled += LearningService_Cancelled;
            learningService.Finished += LearningService_Finished;
            learningService.FloorLearned += LearningService_FloorLearned;
            learningService.Started += LearningService_Started;
            // Not awaited, so learn mode entry and the service start continue after OnPrepare
            // returns.
            StartService();

        }

        /// <summary>
        /// Learn mode is entered first, which may prompt for a password or pop the screen. If it was
        /// entered, the service starts, and Reset waits until a trip can begin.
        /// </summary>
        private async void StartService()
        {
            await EnterPasswordProtectedMode();
            if (learnModeRefused)
                return;

            // The temperature wait text is shown while the service starts.
            SetPendingStableTemperatureState();
            try
            {
                await learningService.StartService();
                Reset();
            }
            catch (Exception e)
            {
                // A start failure is only logged; Reset is not reached, so the screen stays in the
                // waiting state.
                logger.LogError(e, "Failed to start service");
            }
        }

        /// <summary>
        /// Clears learnModeRefused and asks for learn mode. A PasswordRequired reply prompts once
        /// through the password extension and, on success, asks for learn mode once more. A failed
        /// prompt, or any final reply other than Ok, sets learnModeRefused and pops the screen.
        /// </summary>
        protected async Task EnterPasswordProtectedMode()
        {
            learnModeRefused = false;
            var result = await learnModeHandler.EnterLearnMode();
            if (result == LoginResult.PasswordRequired)
            {
                var loginResult = await this.EnterPasswordProtectedMode(loginModeHandler, localizer, userDialogs);
                if (!loginResult.Success)
                {
                    learnModeRefused = true;
                    messengerHub.PublishAsync(this, new PopViewModelMessage());
                    return;
                }
                result = await learnModeHandler.EnterLearnMode();
            }

            if (result != LoginResult.Ok)
            {
                learnModeRefused = true;
                messengerHub.PublishAsync(this, new PopViewModelMessage());
            }
        }

        private void LearningService_Started(object sender, StartLearnReply e)
        {
            // Both Failed and Wait end in Cancelled and differ only in the text shown; only Ok
            // moves on to Running.
            switch (e)
            {
                case StartLearnReply.Failed:
                    State = LearnState.Cancelled;
                    UserFeedbackInfo = localizer["FAIL"];
                    break;

                case StartLearnReply.Ok:
                    OnLearningStarted();
                    break;

                case StartLearnReply.Wait:
                    State = LearnState.Cancelled;
                    UserFeedbackInfo = localizer[LocalizationKeys.WAIT_FOR_IPS_TEMPERATURE_TO_STABILIZE];

                    break;
            }
        }

        private void LearningService_Finished(object sender, EventArgs e)
        {
            OnLearningCompleted();
        }

        private void LearningService_Cancelled(object sender, EventArgs e)
        {
            Cancelled();
        }

        private void Cancelled()
        {
            UserFeedbackInfo = localizer[LocalizationKeys.LEARNING_TRIP_WAS_CANCELLED];
            State = LearnState.Cancelled;
        }

        private void LearningService_FloorLearned(object sender, int e)
        {
            OnFloorLearned(e);
        }

        public async void ExecuteStart()
        {
            try
            {
                // Loading stays set until a service event changes it. A cancelled or timed-out
                // call goes back to waiting through Reset, and any other error is only logged.
                State = LearnState.Loading;
                await learningService.StartLearnAsync(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                Reset();
            }
            catch (TimeoutException)
            {
                Reset();
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to start learning");
            }
        }

        private void OnLearningStarted()
        {
            State = LearnState.Running;
            UserFeedbackInfo = localizer[LocalizationKeys.LEARNING_TRIP_RUN_TO_EACH_FLOOR];
        }

        private void OnFloorLearned(int floor)
        {
            // The floor is shown one higher than the number the service reports. Example: 0 shows
            // floor 1, and 3 shows floor 4.
            Floor = floor + 1;
        }

        private void OnLearningCompleted()
        {
            State = LearnState.Finished;
            UserFeedbackInfo = localizer[LocalizationKeys.LEARNING_TRIP_IS_COMPLETE];
        }

        public async void ExecuteCancel()
        {
            // Only a running trip can be cancelled; in any other state the call is ignored.
            if (State != LearnState.Running)
                return;

            try
            {
                State = LearnState.Loading;
                await learningService.StopLearnAsync(cancellationTokenSource.Token);

                // The cancelled state is set as soon as the stop call returns, using the same
                // values that the service's Cancelled event would set.
                Cancelled();
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to stop learning");
            }
        }

        public void ExecuteReset()
        {
            Reset();
        }

        /// <summary>
        /// Waits for the service to be ready while the temperature wait text is shown. A cancelled
        /// wait returns and keeps the waiting state; any other error is logged, and the screen
        /// still moves on to PendingUserInput.
        /// </summary>
        private async void Reset()
        {
            SetPendingStableTemperatureState();

            try
            {
                await learningService.AwaitReadyToStart(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to await ready to start");
            }

            SetPendingUserInputState();
        }

        private void SetPendingStableTemperatureState()
        {
            State = LearnState.PendingStableTemperature;
            // Floor is set back to 1 here, and again when user input is pending, so each new trip
            // starts counting from the first floor.
            Floor = 1;
            UserFeedbackInfo = localizer[LocalizationKeys.WAIT_FOR_IPS_TEMPERATURE_TO_STABILIZE];
        }

        private void SetPendingUserInputState()
        {
            State = LearnState.PendingUserInput;
            Floor = 1;
            UserFeedbackInfo = localizer[LocalizationKeys.LEARNING_TRIP_START_DESCRIPTION];
        }

        /// <summary>
        /// The service is stopped before learn mode is exited; if the service stop throws, the
        /// error is logged and learn mode is not exited.
        /// </summary>
        private async void StopService()
        {
            try
            {
                await learningService.StopService();
                await learnModeHandler.ExitLearnMode();
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }
        }

        protected override void OnStopping()
        {
            // StopService is started without awaiting, and the token source is then disposed and
            // cleared.
            StopService();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
        }
    }
}
