/*
 * Lets the user walk the device's sound index as a tree and pick or preview a file. OnPrepare
 * loads the index through the service and builds folder and file view models whose click callbacks
 * point back here. Open then makes one container current and announces the new Items. Back
 * navigation climbs through folder parents. A tap publishes the picked file and a close request,
 * and a long press plays the file on the device under a token that is cancelled on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.Logging;
using ValviMex.IndexFilePicker;
using ValviMex.IndexFilePicker.ViewModels;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.ViewModels.FilePicker;
using AlvoRia.Services.DeviceSoundIndexFileSystem;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// Browses the device's sound index file folder by folder. Tapping a file picks it and closes
    /// the browser; a long press plays it on the device.
    /// </summary>
    public class IndexFileBrowserViewModel : ViewModel<IndexFileBrowserViewModel.Config>
    {
        public class Config : SerializableArg
        {
            /// <summary>
            /// Used as a localization key for the title.
            /// </summary>
            public string Name { get; set; }

            public static Config Create(string name)
            {
                return new Config { Name = name };
            }
        }

        private readonly IDeviceSoundIndexService deviceSoundIndexService;
        /// <summary>
        /// Created here rather than injected; it turns the loaded index into the folder and file
        /// view models.
        /// </summary>
        private readonly ViewModelBuilder viewModelBuilder;
        private readonly IMessengerHub messengerHub;
        private readonly ILocalizer localizer;
        private readonly ILogger logger;
        private CancellationTokenSource playCancellationTokenSource;
        /// <summary>
        /// The container whose children are shown; it stays null until the index has loaded.
        /// </summary>
        private IContainer current;

        /// <summary>
        /// Raised when Items changes to the children of another folder.
        /// </summary>
        public event EventHandler ItemsChanged;

        /// <summary>
        /// Folders (FolderViewModel) and files (FileViewModel) of the open folder.
        /// </summary>
        public IReadOnlyList<object> Items => current?.Children ?? new List<object>();

        public IndexFileBrowserViewModel(IDeviceSoundIndexService deviceSoundIndexService, IMessengerHub messengerHub, ILocalizer localizer, ILogger logger)
        {
            this.deviceSoundIndexService = deviceSoundIndexService;
            this.messengerHub = messengerHub;
            this.localizer = localizer;
            this.logger = logger;
            viewModelBuilder = new ViewModelBuilder();
            playCancellationTokenSource = new CancellationTokenSource();
        }

        protected override void OnConfigure(Config config)
        {
            Title = localizer[config.Name];
        }

        /// <summary>
        /// This handler is async void, so a load error cannot reach the caller; the error is logged
        /// and the list stays empty.
        /// </summary>
        protected override async void OnPrepare()
        {
            try
            {
                // Does nothing when the index of the device's version is loaded already.
                await deviceSoundIndexService.LoadIdxFileAsync();
                // With no index loaded, nothing is opened and Items keeps returning an empty list.
                if (deviceSoundIndexService.IdxFile != null)
                {
                    Open(viewModelBuilder.BuildViewModels(deviceSoundIndexService.IdxFile, OnFileClicked, OnFileLongClicked, OnFolderClicked));
                }
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }
        }

        /// <summary>
        /// Goes up one folder; returns false at the top, where the view closes.
        /// </summary>
        public bool OnBackPressed()
        {
            // Only a folder with a parent can go up; anything else, including the top container,
            // returns false.
            if (current is FolderViewModel folder && folder.Parent != null)
            {
                Open(folder.Parent);
                return true;
            }

            return false;
        }

        private void Open(IContainer container)
        {
            // current is set before both notifications, so listeners reading Items see the new
            // folder's children.
            current = container;
            RaisePropertyChanged(nameof(Items));
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnFolderClicked(FolderViewModel folder)
        {
            Open(folder);
        }

        private void OnFileClicked(FileViewModel file)
        {
            // The pick is published first, then the request to close the browser; neither publish
            // is awaited.
            messengerHub.PublishAsync(this, new IndexFilePickedMessage(file.File));
            messengerHub.PublishAsync(this, new PopViewModelMessage());
        }

        private async void OnFileLongClicked(FileViewModel file)
        {
            try
            {
                // Playing uses the shared token, so closing the browser cancels any sound still
                // running; that cancellation is swallowed, and other errors are only logged.
                await deviceSoundIndexService.PlaySound(file.File, playCancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                logger.LogError(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Cancels pending plays before the source is disposed.
            playCancellationTokenSource.Cancel();
            playCancellationTokenSource.Dispose();
        }
    }
}
