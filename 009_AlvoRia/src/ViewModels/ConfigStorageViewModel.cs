/*
 * Shows the configuration files kept in local storage and lets the user save the device's current
 * configuration under a name, or download one from the cloud by serial number. OnPrepare first
 * enters configuration mode, asking for a password if the device requires one. Only after that
 * succeeds does it load the list and subscribe to file changes, cloud connectivity and
 * resolve-dialog requests. The static ReloadItems keeps the item collection matched to the stored
 * file paths by removing, reordering and inserting items in place rather than rebuilding it.
 * ExitConfigurationMode leaves the mode, waits for the unit to go idle and then pops the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Messages;
using AlvoRia.Services;
using AlvoRia.Services.DeviceConfigV2;
using AlvoRia.Services.DeviceIdleMode;
using AlvoRia.Services.Globalization;
using AlvoRia.Services.ModeHandler;
using AlvoRia.ViewModels.DeviceConfiguration;
using System.Net;
using ValviMex.Logging.AppCenter;
using AlvoRia.Products.Configuration;
using ValviMex.CloudConnectivity.Abstract;
using AlvoRia.ViewModels.Extensions.PasswordPrompt;

namespace AlvoRia.ViewModels
{
    [ViewModelPresentation(PrimaryTextKey = "CONFIGURATION_STORAGE", SubTextKey = "CONFIGURATION_STORAGE_DESCRIPTION", Image = "ic_feature_config")]
    public class ConfigStorageViewModel : ViewModel
    {
        readonly IUserDialogs userDialogs;
        readonly ILocalizer localizer;
        readonly IMessengerHub messengerHub;
        private readonly ILogger logger;
        private readonly IEConnectMobileClientApi eConnectApi;
        private readonly ICultureProvider cultureProvider;
        private readonly IConfigModeService configModeService;
        private readonly ILoginModeService loginModeService;
        private readonly IIdleModeService idleModeService;
        private readonly IComIf comIf;
        private readonly LocalConfigStorage localConfigStorageService;
        private readonly ConfigurationHandler configurationHandler;
        /// <summary>
        /// Replaced with a new ten-second source each time a cloud download starts; the token field
        /// below always belongs to the current source.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;
        private SubscriptionToken subscriptionToken;
        /// <summary>
        /// Set by the first ExitConfigurationMode call and never cleared, so later calls on the
        /// same instance return at once.
        /// </summary>
        private bool exiting;

        public ObservableCollection<ConfigStorageItemViewModel> Items { get; set; }
        /// <summary>
        /// Forwards the configuration handler's resolve-dialog request, with this view model as the
        /// sender.
        /// </summary>
        public event EventHandler OnShowResolveDialog;

        public DeviceConfigResolveViewModel DeviceConfigResolveViewModel { get; set; }
        public bool IsCloudConnected => eConnectApi.IsOnline;
        public string DeviceConfigStorageDefaultText => localizer["DEVICE_CONFIG_STORAGE_DEFAULT_TEXT"];
        /// <summary>
        /// Collection changes do not notify this property, so ReloadItems raises its change itself
        /// after each reload.
        /// </summary>
        public bool IsPlaceholderHidden => Items.Count > 0;

        public ConfigStorageViewModel(
            IUserDialogs userDialogs,
            ILocalizer localizer,
            IMessengerHub messengerHub,
            ILogger logger,
            IEConnectMobileClientApi eConnectApi,
            ICultureProvider cultureProvider,
            IConfigModeService configModeService,
            ILoginModeService loginModeService,
            IIdleModeService idleModeService,
            IComIf comIf,
            LocalConfigStorage localConfigStorageService,
            ConfigurationHandler configurationHandler)
        {
            Items = new ObservableCollection<ConfigStorageItemViewModel>();

            this.userDialogs = userDialogs;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
            this.logger = logger;
            this.eConnectApi = eConnectApi;
            this.cultureProvider = cultureProvider;
            this.localConfigStorageService = localConfigStorageService;
            this.configModeService = configModeService;
            this.loginModeService = loginModeService;
            this.idleModeService = idleModeService;
            this.comIf = comIf;
            this.configurationHandler = configurationHandler;

            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
        }

        /// <summary>
        /// This is async void, so no caller observes its exceptions. If entering the mode fails, it
        /// shows a toast and pops the view after a one-second delay. It returns before any item is
        /// loaded or any subscription is made.
        /// </summary>
        protected override async void OnPrepare()
        {
            Title = localizer["LOCAL_STORAGE"];
            try
            {
                // The one-minute token is passed to each EnterConfigMode call made while entering
                // the mode.
                using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1)))
                {
                    var token = cts.Token;
                    await EnterConfigurationMode(token);
                }
            }
            catch (OperationCanceledException)
            {
                userDialogs.Toast(localizer["FAILED_TO_ENTER_MODE"]);
                await Task.Delay(1000);
                messengerHub.PublishAsync(this, new PopViewModelMessage());
                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // The handlers added here are removed in two places: FilesChanged in OnStopping, and
            // the connectivity subscription and resolve handler in Dispose.
            ReloadItems();
            subscriptionToken = messengerHub.Subscribe<CloudConnectivityChangedMessage>((object sender, CloudConnectivityChangedMessage args) =>
            {
                RaisePropertyChanged(nameof(IsCloudConnected));
            });
            localConfigStorageService.FilesChanged += LocalConfigStorageService_FilesChanged;
            configurationHandler.OnShowResolveDialog += ConfigurationHandler_OnShowResolveDialog;
        }

        private void ConfigurationHandler_OnShowResolveDialog(object sender, EventArgs e) => OnShowResolveDialog?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Tries to enter the mode once. A PasswordRequired result leads to the password prompt and
        /// exactly one retry. A declined prompt, or any final result other than Ok, is thrown as
        /// OperationCanceledException, which OnPrepare treats as a failure to enter.
        /// </summary>
        private async Task EnterConfigurationMode(CancellationToken cancellationToken)
        {
            var loginResult = await configModeService.EnterConfigMode(cancellationToken).ConfigureAwait(false);
            if (loginResult == LoginResult.PasswordRequired)
            {
                var result = await this.EnterPasswordProtectedMode(loginModeService, localizer, userDialogs).ConfigureAwait(false);
                if (!result.Success)
                {
                    throw new OperationCanceledException();
                }

                loginResult = await configModeService.EnterConfigMode(cancellationToken).ConfigureAwait(false);
            }

            if (loginResult != LoginResult.Ok)
            {
                throw new OperationCanceledException();
            }
        }

        protected override void OnStopping()
        {
            base.OnStopping();
            localConfigStorageService.FilesChanged -= LocalConfigStorageService_FilesChanged;
        }

        private void LocalConfigStorageService_FilesChanged(object sender, EventArgs e)
        {
            ReloadItems();
        }

        /// <summary>
        /// Each path that is new to the list gets an item built with this view model's services.
        /// </summary>
        private void ReloadItems()
        {
            ReloadItems(Items, localConfigStorageService.Files, (string filePath) => new ConfigStorageItemViewModel(filePath, cultureProvider, localConfigStorageService, localizer, userDialogs, logger, messengerHub));
            RaisePropertyChanged(nameof(IsPlaceholderHidden));
        }

        /// <summary>
        /// Keeps the items sorted by FilePath and matched one-to-one with the source paths.
        /// Example: items [b, d] and source [a, c, d]. Cull removes b, leaving [d]. Sort leaves [d]
        /// unchanged. Add inserts a before d and then c before d, giving [a, c, d].
        /// </summary>
        internal static void ReloadItems(ObservableCollection<ConfigStorageItemViewModel> items, IEnumerable<string> source, Func<string, ConfigStorageItemViewModel> createNewItemFunc)
        {
            // The order matters. Add finds an insert position by looking for the first item with a
            // larger path, which only works once the list is already sorted.
            Cull(items, source);
            Sort(items);
            Add(items, source, createNewItemFunc);
        }

        /// <summary>
        /// Walks backwards so that RemoveAt never shifts an item that has not been checked yet.
        /// Each item is compared against the whole source.
        /// </summary>
        internal static void Cull(IList<ConfigStorageItemViewModel> items, IEnumerable<string> source)
        {
            for (var i = items.Count() - 1; i >= 0; i--)
            {
                var item = items[i];
                if (!source.Any(fp => fp == item.FilePath))
                {
                    items.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Moves each item to its index in a sorted copy. Using Move means observers see moves
        /// rather than a reset. Example: [c, a, b] sorts to [a, b, c]. At i=0, c moves from 0 to 2,
        /// giving [a, b, c], and the later indices already match.
        /// </summary>
        internal static void Sort(ObservableCollection<ConfigStorageItemViewModel> items)
        {
            var sortedList = items.OrderBy(item => item.FilePath).ToList();
            for (var i = 0; i < items.Count(); i++)
            {
                var item = items[i];
                var oldIndex = items.IndexOf(item);
                var newIndex = sortedList.IndexOf(item);
                if (oldIndex != newIndex)
                {
                    items.Move(oldIndex, newIndex);
                }
            }
        }

        /// <summary>
        /// Each missing path is inserted before the first item whose path sorts after it, or
        /// appended if none does. The Where filter is evaluated lazily against the live list, so a
        /// path that appears twice in the source is added only once.
        /// </summary>
        internal static void Add(IList<ConfigStorageItemViewModel> items, IEnumerable<string> source, Func<string, ConfigStorageItemViewModel> createNewItemFunc)
        {
            foreach (var item in source.Where(fp => !items.Any(i => i.FilePath == fp)))
            {
                var insertBefore = items.FirstOrDefault(i => i.FilePath.CompareTo(item) > 0);
                int index = insertBefore == null ? items.Count : items.IndexOf(insertBefore);
                var newItem = createNewItemFunc(item);
                items.Insert(index, newItem);
            }
        }

        public void SaveButtonClicked() => SaveConfigurationDialog();

        /// <summary>
        /// On a real connection, it shows a loading dialog while it leaves the mode and waits for
        /// the unit to go idle. Errors there are logged and the view is still popped. When IsPhony
        /// is set, it awaits only ExitConfigMode, with no dialog and no catch.
        /// </summary>
        public async Task ExitConfigurationMode()
        {
            if (exiting)
            {
                return;
            }

            exiting = true;
            logger.LogInformation("Exiting configuration");
            if (!comIf.IsPhony)
            {
                using (var progressDialog = userDialogs.Loading())
                {
                    try
                    {
                        progressDialog.PercentComplete = 0;
                        progressDialog.Title = localizer["EXITING_CONFIGURATION_MODE"];
                        await configModeService.ExitConfigMode().ConfigureAwait(false);
                        progressDialog.Title = localizer["WAITING_FOR_UNIT_TO_RESPOND"];
                        await idleModeService.WaitTillIdle().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e);
                    }
                }
            }
            else
            {
                await configModeService.ExitConfigMode().ConfigureAwait(false);
            }

            // The PublishAsync call is not awaited.
            messengerHub.PublishAsync(this, new PopViewModelMessage());
        }

        /// <summary>
        /// The name only pre-fills the prompt, and SaveButtonClicked passes none. Cancelling the
        /// prompt ends the method without saving.
        /// </summary>
        private async void SaveConfigurationDialog(string name = "")
        {
            var result = await userDialogs.PromptAsync(new PromptConfig()
            {
                Text = name,
                Title = localizer["SAVE_CONFIGURATION"],
                OkText = localizer["SAVE"],
                CancelText = localizer["CANCEL"],
                IsCancellable = true
            });

            if (!result.Ok)
            {
                return;
            }

            try
            {
                await Task.Delay(500);
                using (var progressDialog = userDialogs.Progress())
                {
                    await Task.Delay(500);
                    CancellationToken token;
                    // The three-minute token limits SaveFile, and each progress report is written
                    // straight into the dialog's percentage.
                    using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(3)))
                    {
                        token = cts.Token;
                        await localConfigStorageService.SaveFile(result.Text, false, token, (int progress) => progressDialog.PercentComplete = progress);
                    }

                    userDialogs.Toast(localizer["CONFIGURATION_SAVED"]);

                    return;
                }                
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to save file");
                // The exception message is looked up as a localization key.
                await userDialogs.AlertAsync(localizer[e.Message], localizer["ERROR"], localizer["OK"]);
            }
        }

        /// <summary>
        /// Asks for a numeric serial number and downloads that device's configuration into local
        /// storage under a loading dialog.
        /// </summary>
        public async void OnDownloadFromCloudButtonClicked()
        {
            logger.LogDebug("OnExecuteDownloadFromCloud");
            var result = await userDialogs.PromptAsync(new PromptConfig()
            {
                Text = "",
                Title = localizer["DOWNLOAD_CONFIG_FROM_CLOUD"],
                Message = localizer["DOWNLOAD_CONFIG_FROM_CLOUD_DESCRIPTION"],
                OkText = localizer["GET_CONFIGURATION"],
                CancelText = localizer["CANCEL"],
                InputType = InputType.Number,
                IsCancellable = true
            });

            if (!result.Ok)
            {
                return;
            }
            // Left-pads the input with zeros to six characters, so "123" becomes "000123"; longer
            // input is left unchanged.
            string serialNumber = result.Text.PadLeft(6, '0');

            logger.LogInformation("Replacing configuration from cloud, by serial number");
            try
            {
                using (var progressDialog = userDialogs.Loading(localizer["DOWNLOADING"]))
                {
                    // Each download disposes the shared source and gets its own ten-second
                    // timeout.
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                    cancellationToken = cancellationTokenSource.Token;
                    await localConfigStorageService.DownloadConfigFromCloudAndSaveInLocalStorage(serialNumber, cancellationToken);
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to download configuration from cloud");
                // A FailedRequestException with status Forbidden shows a dedicated message. One
                // with any other status is only logged. Any other exception shows its raw message.
                if (e is FailedRequestException failedRequestException)
                {
                    if (failedRequestException.StatusCode == HttpStatusCode.Forbidden)
                    {
                        await userDialogs.AlertAsync(localizer["DOWNLOAD_CONFIG_FORBIDDEN_MESSAGE"], localizer["ERROR"], localizer["OK"]);
                    }
                }
                else
                {
                    await userDialogs.AlertAsync(e.Message, localizer["ERROR"], localizer["OK"]);
                }
            }
        }

        /// <summary>
        /// Releases the shared token source, the connectivity subscription, the resolve-dialog
        /// handler and the resolve view model; FilesChanged is removed in OnStopping instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            cancellationTokenSource.Dispose();
            subscriptionToken?.Dispose();
            configurationHandler.OnShowResolveDialog -= ConfigurationHandler_OnShowResolveDialog;
            DeviceConfigResolveViewModel?.Dispose();
        }


    }
}
