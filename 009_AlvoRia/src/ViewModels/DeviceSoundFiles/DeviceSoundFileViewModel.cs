/*
 * Manages a folder of WAV recordings for one product: it lists them newest first, records new
 * ones, and plays, renames, deletes or installs them through callbacks wired into each row item.
 * OnConfigure stores the arguments, and OnPrepare resolves and creates the folder, subscribes to
 * the recorder's events and fills Items; Dispose removes those subscriptions. Recorder events
 * arrive off the main thread and are posted onto it before they touch IsRecording, RecordingTime
 * or Items. Rename and Delete take a row's index into Items, so they rely on Items matching the
 * list the view shows.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Services.DeviceSoundFiles;
using AlvoRia.Services.IO;
using Xamarin.Essentials.Interfaces;

namespace AlvoRia.ViewModels.DeviceSoundFiles
{
    /// <summary>
    /// Records, plays, renames and deletes the product's sound files (WAV files in the product's
    /// sound file folder). With IsInstall a file can be picked for a message slot of the device; the
    /// pick is published as a DeviceSoundFileMessage and the screen closes.
    /// </summary>
    [ViewModelPresentation(PrimaryTextKey = "SOUND_FILES", SubTextKey = "SOUND_FILES_DESCRIPTION", Image = "ic_voice_station")]
    public class DeviceSoundFileViewModel : ViewModel<DeviceSoundFileViewModel.Config>
    {
        /// <summary>
        /// Navigation arguments: IsInstall decides whether rows may offer installing, and
        /// ProductName selects the sound file folder.
        /// </summary>
        public class Config : SerializableArg
        {
            public bool IsInstall { get; set; }
            public string ProductName { get; set; }

            public static Config Create(bool isInstall, string productName)
            {
                return new Config { IsInstall = isInstall, ProductName = productName };
            }
        }

        /// <summary>
        /// Used both to filter the folder listing and to build a renamed file's name; recordings
        /// get the same extension from the recorder.
        /// </summary>
        private const string FileExtension = ".wav";

        private readonly IAudioRecorder audioRecorder;
        private readonly IAudioPlayer audioPlayer;
        private readonly IFileSystemService fileSystemService;
        private readonly ILocalizer localizer;
        private readonly IMessengerHub messengerHub;
        private readonly IUserDialogs userDialogs;
        private readonly IMainThread mainThread;
        private readonly SoundFileConfig soundFileConfig;
        private readonly ILogger logger;
        /// <summary>
        /// Set in OnConfigure and read from OnPrepare on, so configuration has to happen before
        /// preparation.
        /// </summary>
        private Config config;
        /// <summary>
        /// Resolved from the product name in OnPrepare; every file operation combines names with
        /// this path.
        /// </summary>
        private string folderPath;

        /// <summary>
        /// Rebuilt wholly by ReloadItems, while Delete removes a single entry instead.
        /// </summary>
        public ObservableCollection<DeviceSoundFileItemViewModel> Items { get; } = new ObservableCollection<DeviceSoundFileItemViewModel>();

        private bool isRecording;
        public bool IsRecording
        {
            get => isRecording;
            private set
            {
                SetProperty(ref isRecording, value);
                // RecordButtonText is computed from IsRecording, so its change has to be raised
                // here as well, or the button would keep its old label.
                RaisePropertyChanged(nameof(RecordButtonText));
            }
        }

        public string RecordButtonText => IsRecording ? localizer["SOUND_FILE_STOP_RECORDING"] : localizer["SOUND_FILE_RECORD"];

        private string recordingTime;
        /// <summary>
        /// Time recorded so far, as m:ss.
        /// </summary>
        public string RecordingTime
        {
            get => recordingTime;
            private set => SetProperty(ref recordingTime, value);
        }

        public DeviceSoundFileViewModel(IAudioRecorder audioRecorder,
                                        IAudioPlayer audioPlayer,
                                        IFileSystemService fileSystemService,
                                        ILocalizer localizer,
                                        IMessengerHub messengerHub,
                                        IUserDialogs userDialogs,
                                        IMainThread mainThread,
                                        SoundFileConfig soundFileConfig,
                                        ILogger logger)
        {
            this.audioRecorder = audioRecorder;
            this.audioPlayer = audioPlayer;
            this.fileSystemService = fileSystemService;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
            this.userDialogs = userDialogs;
            this.mainThread = mainThread;
            this.soundFileConfig = soundFileConfig;
            this.logger = logger;
        }

        protected override void OnConfigure(Config config)
        {
            this.config = config;
        }

        protected override void OnPrepare()
        {
            Title = localizer["SOUND_FILES"];
            folderPath = fileSystemService.GetDeviceSoundFileFolderPath(config.ProductName);
            // Creates the folder when it is missing and does nothing when it exists, so the
            // listing in ReloadItems does not fail on the first visit.
            Directory.CreateDirectory(folderPath);

            // The recorder reports on its own thread, so each handler below hands its work to the
            // main thread; these subscriptions are undone in Dispose.
            audioRecorder.OnRecordingStarted += AudioRecorder_OnRecordingStarted;
            audioRecorder.OnRecordingStopped += AudioRecorder_OnRecordingStopped;
            audioRecorder.OnElapsedTimeChanged += AudioRecorder_OnElapsedTimeChanged;

            ReloadItems();
        }

        protected override void OnStopping()
        {
            // Leaving the screen stops any playback and any running recording, so neither keeps
            // going after the screen is gone.
            audioPlayer.StopPlaying();
            audioRecorder.StopRecording();
        }

        /// <summary>
        /// Starts a recording named after the current time, or stops the running one.
        /// </summary>
        public void RecordButtonClicked()
        {
            if (IsRecording)
            {
                audioRecorder.StopRecording();
            }
            else
            {
                // Playback is stopped before recording starts so the player and recorder are not
                // active together; the new file's name is the local time in yyyyMMdd_HHmmss form,
                // which sorts in time order.
                audioPlayer.StopPlaying();
                // The recorder adds the .wav extension.
                audioRecorder.StartRecording(Path.Combine(folderPath, DateTime.Now.ToString("yyyyMMdd_HHmmss")));
            }
        }

        private void AudioRecorder_OnRecordingStarted(object sender, EventArgs e)
        {
            mainThread.BeginInvokeOnMainThread(() =>
            {
                // Resets the display to 0:00 when a new recording begins, before any elapsed-time
                // event arrives.
                RecordingTime = TimeSpan.Zero.ToString(@"m\:ss");
                IsRecording = true;
            });
        }

        /// <summary>
        /// Raised by the user's stop or by the recorder at its length limit, on its own thread.
        /// The recorder writes the WAV header after it stops, so the list is read a little later.
        /// </summary>
        private async void AudioRecorder_OnRecordingStopped(object sender, EventArgs e)
        {
            // The half-second wait runs off the main thread, and only the state change and the
            // reload are posted to it.
            await Task.Delay(500);
            mainThread.BeginInvokeOnMainThread(() =>
            {
                IsRecording = false;
                // Reloading picks up the new recording, and ReloadItems checks again whether it is
                // a valid WAV file.
                ReloadItems();
            });
        }

        private void AudioRecorder_OnElapsedTimeChanged(object sender, long milliseconds)
        {
            mainThread.BeginInvokeOnMainThread(() =>
            {
                // Only the minutes and seconds parts are shown: 65000 ms gives 1:05.
                RecordingTime = TimeSpan.FromMilliseconds(milliseconds).ToString(@"m\:ss");
            });
        }

        /// <summary>
        /// Newest file first. Only files that are valid WAV files for the device can be installed.
        /// </summary>
        private void ReloadItems()
        {
            // The list is rebuilt from disk each time rather than patched, so it matches the
            // folder after recordings and renames.
            Items.Clear();
            // Only top-level *.wav files are listed, ordered by creation time, newest first.
            var files = new DirectoryInfo(folderPath).GetFiles("*" + FileExtension).OrderByDescending(file => file.CreationTime);
            foreach (var file in files)
            {
                // A row offers installing only when the screen was opened for installing and the
                // recorder accepts the file as a valid WAV file; each row's callbacks route back
                // into this view model.
                Items.Add(new DeviceSoundFileItemViewModel(file, localizer, config.IsInstall && audioRecorder.IsWaveFile(file))
                {
                    OnItemInstall = Install,
                    OnPlay = Play,
                    OnRename = Rename,
                    OnDelete = Delete
                });
            }
        }

        private void Play(DeviceSoundFileItemViewModel item)
        {
            audioPlayer.StartPlaying(item.FilePath);
        }

        /// <summary>
        /// Asks for the device's message slot that the file is to replace.
        /// </summary>
        private void Install(string name)
        {
            // The item passes only its file name, so the full path is rebuilt from the current
            // folder.
            string filePath = Path.Combine(folderPath, name);
            var messages = soundFileConfig.Messages;
            var actionSheetConfig = new ActionSheetConfig { Title = localizer["SOUND_FILE_SELECT_MESSAGE"] };
            // Adds one action-sheet entry for each configured message slot, in the configured
            // order; the chosen index is what the receiver gets as SelectedPosition.
            for (int i = 0; i < messages.Count; i++)
            {
                // Copied on each pass because a for loop's variable is shared by all passes;
                // capturing i directly would make every entry report messages.Count.
                int position = i;
                actionSheetConfig.Add(messages[i], () =>
                {
                    audioPlayer.StopPlaying();
                    // The pick message is published first, then the request to close this screen;
                    // neither publish is awaited.
                    messengerHub.PublishAsync(this, new DeviceSoundFileMessage { FilePath = filePath, SelectedPosition = position });
                    messengerHub.PublishAsync(this, new PopViewModelMessage());
                });
            }
            actionSheetConfig.SetCancel(localizer["CANCEL"]);
            userDialogs.ActionSheet(actionSheetConfig);
        }

        private async void Rename(int position)
        {
            // position indexes Items, so it has to come from the same list the view displays.
            var item = Items[position];
            var result = await userDialogs.PromptAsync(new PromptConfig
            {
                Title = localizer["RENAME"],
                Text = Path.GetFileNameWithoutExtension(item.Name),
                OkText = localizer["OK"],
                CancelText = localizer["CANCEL"]
            });
            // Cancelling, or entering only whitespace, leaves the file untouched.
            if (!result.Ok || string.IsNullOrWhiteSpace(result.Text))
            {
                return;
            }

            // The entered name is trimmed and the extension added again: entering " intro "
            // targets intro.wav in the same folder.
            string newPath = Path.Combine(folderPath, result.Text.Trim() + FileExtension);
            // A file that already has that name is reported instead of being overwritten.
            if (File.Exists(newPath))
            {
                await userDialogs.AlertAsync(localizer["FILE_ALREADY_EXISTS"], localizer["ERROR"], localizer["OK"]);
                return;
            }

            try
            {
                File.Move(item.FilePath, newPath);
            }
            catch (Exception e)
            {
                // Any failure to move the file is logged and shown as invalid input; the list is
                // reloaded either way.
                logger.LogError(e);
                await userDialogs.AlertAsync(localizer["INVALID_INPUT"], localizer["ERROR"], localizer["OK"]);
            }
            ReloadItems();
        }

        private async void Delete(int position)
        {
            var item = Items[position];
            // Nothing is deleted unless the user confirms in the dialog, which shows the file
            // name.
            if (!await userDialogs.ConfirmAsync(item.Name, localizer["DELETE"], localizer["DELETE"], localizer["CANCEL"]))
            {
                return;
            }

            // Playback is stopped first, since the file being deleted may be the one playing.
            audioPlayer.StopPlaying();
            File.Delete(item.FilePath);
            // The row is removed directly instead of reloading the whole folder.
            Items.Remove(item);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Undoes the subscriptions made in OnPrepare, so the recorder no longer calls into a
            // disposed view model.
            audioRecorder.OnRecordingStarted -= AudioRecorder_OnRecordingStarted;
            audioRecorder.OnRecordingStopped -= AudioRecorder_OnRecordingStopped;
            audioRecorder.OnElapsedTimeChanged -= AudioRecorder_OnElapsedTimeChanged;
        }
    }
}
