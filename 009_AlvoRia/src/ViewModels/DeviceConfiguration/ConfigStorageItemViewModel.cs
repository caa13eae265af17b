/*
 * Shows one stored configuration backup, whose Name and Date are read from the local storage by
 * file path on every request. A click opens an action dialog. Load writes the file to the device
 * behind a progress dialog, then shows a success toast. Rename prompts for a new name and takes
 * over the path the storage reports back. Delete asks for confirmation first. Any exception from
 * these actions is logged and shown as a toast.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.Models.Controls.ActionDialog;
using AlvoRia.Services.DeviceConfigurationBackup;
using AlvoRia.Services.Globalization;
using AlvoRia.Services.UserDialogs;

namespace AlvoRia.ViewModels.DeviceConfiguration
{
    /// <summary>
    /// One stored backup: tapping it offers to write it to the device, rename it or delete it.
    /// </summary>
    public class ConfigStorageItemViewModel : ViewModel, IClickable
    {
        private readonly ICultureProvider cultureProvider;
        private readonly ILocalConfigStorage localConfigStorage;
        private readonly ILocalizer localizer;
        private readonly IUserDialogs userDialogs;
        private readonly ILogger logger;
        /// <summary>
        /// Changed after construction only through FilePath's setter, so every change also
        /// refreshes Name.
        /// </summary>
        private string filePath;

        public string FilePath
        {
            get => filePath;
            private set
            {
                SetProperty(ref filePath, value);
                // Name is derived from the path, so its bindings must be told as well.
                RaisePropertyChanged(nameof(Name));
            }
        }

        public string Name => localConfigStorage.GetName(FilePath);
        /// <summary>
        /// Formatted with the current UI culture on every read.
        /// </summary>
        public string Date => localConfigStorage.GetLastWriteTime(FilePath).ToString(cultureProvider.CurrentUICulture);
        public Action<object> OnClick => item => ShowActions();

        public ConfigStorageItemViewModel(string filePath, ICultureProvider cultureProvider, ILocalConfigStorage localConfigStorage, ILocalizer localizer, IUserDialogs userDialogs, ILogger logger, IMessengerHub messengerHub)
        {
            this.filePath = filePath;
            this.cultureProvider = cultureProvider;
            this.localConfigStorage = localConfigStorage;
            this.localizer = localizer;
            this.userDialogs = userDialogs;
            this.logger = logger;
        }

        private async void ShowActions()
        {
            var load = new ActionDialogOption { Title = localizer["LOAD"] };
            var rename = new ActionDialogOption { Title = localizer["RENAME"] };
            var delete = new ActionDialogOption { Title = localizer["DELETE"] };
            // The three options are new instances on each call, and the result is matched against
            // them by reference below.
            var result = await userDialogs.ActionDialog(Name, new List<ActionDialogOption> { load, rename, delete }, localizer["CANCEL"]);
            if (!result.Ok)
            {
                return;
            }

            try
            {
                if (result.Value == load)
                {
                    using (var progress = userDialogs.Progress(localizer["LOAD"]))
                    {
                        // The progress dialog closes when the using block ends, also when loading
                        // throws.
                        await localConfigStorage.LoadFile(FilePath, CancellationToken.None, percent => progress.PercentComplete = percent);
                    }
                    userDialogs.SuccessToast(localizer["LOAD"] + ": " + Name);
                }
                else if (result.Value == rename)
                {
                    var prompt = await userDialogs.PromptAsync(new PromptConfig { Title = localizer["RENAME"], Text = Name, OkText = localizer["OK"], CancelText = localizer["CANCEL"] });
                    if (prompt.Ok)
                    {
                        // The new path arrives through the callback. Setting FilePath then raises
                        // changes for both FilePath and Name.
                        localConfigStorage.RenameFile(FilePath, prompt.Text, newFilePath => FilePath = newFilePath);
                    }
                }
                else if (await userDialogs.ConfirmAsync(Name, localizer["DELETE"], localizer["OK"], localizer["CANCEL"]))
                {
                    localConfigStorage.DeleteFile(FilePath);
                }
            }
            catch (Exception e)
            {
                logger.LogError(e);
                // The exception message is looked up as a localization key before it is shown.
                userDialogs.ErrorToast(localizer[e.Message]);
            }
        }
    }
}
