/*
 * Drives a device configuration screen. OnPrepare subscribes to the configuration handler, enters
 * config mode (prompting for a password if needed), fills Items with view models for the trunk
 * group, and offers any pending cloud configuration. Navigation is a stack of bar buttons whose
 * Tag holds the group to show. Pushing, popping or clicking a button clears Items and rebuilds
 * them from the handler's current group through CreateItemViewModel. Item view models report
 * changes through ConfigurationItem_PropertyChanged, while the handler's ConfigurationItemChanged
 * events add or remove entries of the visible group. Exiting reads every parameter back, saves
 * cache and change log, leaves config mode, waits for idle and pops the view.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Extensions;
using AlvoRia.Messages;
using AlvoRia.Models.Controls.PickerDialog;
using AlvoRia.Models.DeviceConfig;
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceIdleMode;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.Email;
using AlvoRia.Services.IO;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;
using AlvoRia.Services.User;
using AlvoRia.Services.UserDialogs;
using AlvoRia.ViewModels.BitMaskPicker;
using AlvoRia.ViewModels.ColorPicker;
using AlvoRia.ViewModels.DeviceConfiguration;
using AlvoRia.ViewModels.DeviceConfiguration.ConfigListElements;
using AlvoRia.ViewModels.Extensions.PasswordPrompt;
using AlvoRia.ViewModels.FilePicker;
using AlvoRia.ViewModels.NavigationBar;
using ValviMex.eConnect.MobileClientApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ValviMex.Logging.AppCenter.Crashes;

namespace AlvoRia.ViewModels
{
    [ViewModelPresentation(PrimaryTextKey = "CONFIGURATION", SubTextKey = "CONFIGURATION_DESCRIPTION", Image = "ic_feature_config")]
    public class DeviceConfigViewModel : ViewModel
    {
        private SemaphoreSlim groupLoadingSemaphore;
        /// <summary>
        /// Set true at the start of PopulateSubgroup and back to false once the current group's
        /// items have been inserted.
        /// </summary>
        protected bool isBlockingClick;
        /// <summary>
        /// Set on the first ExitConfigurationMode call and never cleared in this class, so the exit
        /// sequence runs at most once per instance and later calls return at once.
        /// </summary>
        protected bool exiting;

        protected IConfigModeService configModeHandler;
        protected ILoginModeService loginModeHandler;
        protected ConfigurationHandler configurationHandler;
        protected ILocalizer localizer;
        protected IMessengerHub messengerHub;
        protected ILogger logger;
        protected IUserDialogs userDialogs;
        protected IIdleModeService idleModeService;
        protected IComIf comIf;
        /// <summary>
        /// Supplies the product id, serial, firmware and hardware versions and the
        /// pending-configuration flag read by the prompts, the support email and ShowToolbar.
        /// </summary>
        protected IProduct device;
        protected IDeviceSoundIndexService deviceSoundIndexService;
        protected IEConnectMobileClientApi eConnectApi;
        protected IChangeLogFileSystemCache changeLogFileSystemCache;
        protected ISettingsService settingsService;
        protected IFileSystemService fileSystemService;
        protected IUserService userService;
        protected IEmailService emailService;

        protected BitMaskPickerViewModel bitMaskPickerViewModel;
        protected ColorPickerViewModel colorPickerViewModel;
        protected IndexFileBrowserViewModel indexFileBrowserViewModel;



        public bool IsPasswordResetable
        {
            get
            {
                // Mirrors the handler; PromptPasswordReset checks the same value and does nothing
                // when it is false.
                return configurationHandler.IsPasswordResetable;
            }
        }

        /// <summary>
        /// Breadcrumb stack. Index 0 is the "Root" button added by InitializeNavigationBar, and
        /// each later entry is a pushed group. A Count of 1 means the trunk is shown; PopGroup and
        /// GotoRoot never remove index 0.
        /// </summary>
        public ObservableCollection<NavigationBarItemViewModel> NavigationStackButtons { get; set; }

        /// <summary>
        /// Holds the view models built by CreateItemViewModel for the group on screen.
        /// InsertItemIfNonexistent keeps them in ascending ConfigurationItem.Position order. Typed
        /// object because CreateItemViewModel returns object.
        /// </summary>
        public ObservableCollection<object> Items { get; set; }

        public override bool IsNavigationBarVisible => true;

        public string Title
        {
            get
            {
                return localizer["CONFIGURATION"];
            }
        }

        public bool ShowToolbar
        {
            get
            {
                // The toolbar is hidden only for the GL6 product id and shown for every other
                // product.
                if (device.DeviceInfo.ProductInfo.Id == Models.Products.GL6.GL6.ID)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Assigned from outside; this class only disposes it in Dispose.
        /// </summary>
        public DeviceConfigResolveViewModel DeviceConfigResolveViewModel { get; set; }

        //
        // Events
        //

        public class ItemUpdatedEventArgs : EventArgs
        {
            /// <summary>
            /// Index of the changed view model inside Items, not its ConfigurationItem.Position.
            /// </summary>
            public int Position { get; set; }

            public ItemUpdatedEventArgs(int position)
            {
                Position = position;
            }
        }

        public delegate void ItemUpdatedEventHandler(object sender, ItemUpdatedEventArgs e);
        /// <summary>
        /// Starts with an empty delegate, so ConfigurationItem_PropertyChanged can raise it without
        /// a null check even when no view listens.
        /// </summary>
        public event ItemUpdatedEventHandler ItemUpdated = delegate { };

        /// <summary>
        /// Raised at the start of ClearItems, before any view model is detached, disposed or
        /// removed, so listeners still see the old Items.
        /// </summary>
        public event EventHandler PrepareClearItems;
        /// <summary>
        /// Relayed from the handler's own resolve-dialog event after a 500 ms delay.
        /// </summary>
        public event EventHandler OnShowResolveDialog;

        public DeviceConfigViewModel(
            IDeviceSoundIndexService deviceSoundIndexService,
            IConfigModeService configModeHandler,
            ILoginModeService loginModeHandler,
            ConfigurationHandler configurationHandler,
            ILocalizer localizer,
            IMessengerHub messengerHub,
            IIdleModeService idleModeService,
            IEConnectMobileClientApi eConnectApi,
            ILogger logger,
            IUserDialogs userDialogs,
            IComIf comIf,
            IProduct device,
            IChangeLogFileSystemCache changeLogFileSystemCache,
            ISettingsService settingsService,
            IFileSystemService fileSystemService,
            IUserService userService,
            IEmailService emailService,
            BitMaskPickerViewModel bitMaskPickerViewModel,
            ColorPickerViewModel colorPickerViewModel,
            IndexFileBrowserViewModel indexFileBrowserViewModel
        )
        {
            this.configModeHandler = configModeHandler;
            this.loginModeHandler = loginModeHandler;
            this.configurationHandler = configurationHandler;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
            this.logger = logger;
            this.userDialogs = userDialogs;
            this.idleModeService = idleModeService;
            this.comIf = comIf;
            this.device = device;
            this.deviceSoundIndexService = deviceSoundIndexService;
            this.eConnectApi = eConnectApi;
            this.changeLogFileSystemCache = changeLogFileSystemCache;
            this.settingsService = settingsService;
            this.fileSystemService = fileSystemService;
            this.userService = userService;
            this.bitMaskPickerViewModel = bitMaskPickerViewModel;
            this.colorPickerViewModel = colorPickerViewModel;
            this.indexFileBrowserViewModel = indexFileBrowserViewModel;
            this.emailService = emailService;

            // Items and the navigation stack exist from construction, so the subscribers and
            // InitializeNavigationBar can use them before OnPrepare finishes.
            this.isBlockingClick = false;
            this.Items = new ObservableCollection<object>();
            this.NavigationStackButtons = new ObservableCollection<NavigationBarItemViewModel>();
            this.groupLoadingSemaphore = new SemaphoreSlim(0);
        }

        /// <summary>
        /// Runs as async void, so only the catch blocks below see its failures. The one-minute
        /// token is passed only to EnterConfigurationMode; PopulateRoot and the
        /// pending-configuration prompt run afterwards inside the same using block without it.
        /// </summary>
        protected override async void OnPrepare()
        {
            try
            {
                comIf.HideDisconnectView = false;
                using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1)))
                {

                    var cancellationToken = cts.Token;
                    
                    // Adds the root button first, so every later push or pop has index 0 to fall
                    // back to.
                    InitializeNavigationBar();
                    // Must succeed before PopulateRoot: a failed password prompt or a non-Ok login
                    // throws OperationCanceledException, which skips population and lands in the
                    // first catch.
                    await EnterConfigurationMode(cancellationToken);
                    
                    PopulateRoot();

                    await HasPendingConfigurationDialog();
                }
            }
            catch (OperationCanceledException ex)
            {
                // Shows the failure toast, waits one second, then pops this view model off the
                // navigation stack.
                userDialogs.Toast(localizer["FAILED_TO_ENTER_MODE"]);
                await Task.Delay(1000);
                messengerHub.PublishAsync(this, new PopViewModelMessage());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Detaches both handler events, so a stopped screen no longer reacts to item changes or
        /// resolve requests; OnResume reattaches them.
        /// </summary>
        protected override void OnStopping()
        {
            configurationHandler.ConfigurationItemChanged -= ConfigurationHandler_ConfigurationItemChanged;
            configurationHandler.OnShowResolveDialog -= ConfigurationHandler_OnShowResolveDialog;
        }

        protected override void OnResume()
        {
            // Removes before adding so each handler ends up attached once, even though
            // EnterConfigurationMode already subscribed or OnResume runs twice in a row; with
            // standard events, removing an absent handler does nothing.
            configurationHandler.ConfigurationItemChanged -= ConfigurationHandler_ConfigurationItemChanged;
            configurationHandler.OnShowResolveDialog -= ConfigurationHandler_OnShowResolveDialog;
            configurationHandler.ConfigurationItemChanged += ConfigurationHandler_ConfigurationItemChanged;
            configurationHandler.OnShowResolveDialog += ConfigurationHandler_OnShowResolveDialog;
        }

        private async void ConfigurationHandler_OnShowResolveDialog(object sender, EventArgs e)
        {
            // Waits 500 ms, then raises this class's OnShowResolveDialog with this view model as
            // sender; being async void, the handler call returns at once.
            await Task.Delay(500);
            OnShowResolveDialog?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a plain-text body: product name, localized serial, firmware and hardware
        /// versions, a blank line, then one "name: list text" line (both localized) for every
        /// visible ParameterBaseControl in Trunk.ItemsAndSubitems. Invisible parameters and
        /// non-parameter items add nothing. The body goes to the email service with the product
        /// name.
        /// </summary>
        public void ComposeConfigSupportEmail()
        {
            string body = string.Empty;
            body += device.DeviceInfo.ProductInfo.Name + "\n";
            body += localizer["SERIAL_NUMBER"] + ": " + device.DeviceInfo.Serial + "\n";
            body += String.Format("{0}: {1}\n", localizer["FIRMWARE_VERSION"], device.DeviceInfo.FirmwareVersion);
            body += String.Format("{0}: {1}\n\n", localizer["HARDWARE_VERSION"], device.DeviceInfo.HardwareVersion);

            configurationHandler.Configuration.Trunk.ItemsAndSubitems.ToList().ForEach((item) =>
            {
                if (item is ParameterBaseControl pbc && pbc.IsVisible)
                {
                    body += localizer[pbc.Name] + ": " + localizer[pbc.ListText] + "\n";
                }
            });

            emailService.ComposeSupportConfigEmail(body, device.DeviceInfo.ProductInfo.Name);
        }

        private async Task HasPendingConfigurationDialog()
        {
            // Nothing happens unless DeviceInfo reports a pending configuration; the confirm
            // dialog is then always shown.
            if (device.DeviceInfo.HasPendingConfiguration)
            {
                var showPendingConfigDialog = await userDialogs.ConfirmAsync(localizer["DOWNLOAD_PENDING_CONFIGURATION_Q"], localizer["PENDING_CONFIGURATION"], localizer["DOWNLOAD"], localizer["NOPE"]);
                var firstItem = device.DeviceInfo;

                logger.LogInformation("Downloading pending configuration from cloud");
                // When IsPhony is set, returns after the prompt even if the user chose to
                // download.
                if (comIf.IsPhony)
                {
                    return;
                }

                if (showPendingConfigDialog)
                {
                    // Uses the DeviceInfo serial and CancellationToken.None, so the relay has no
                    // timeout; errors are shown as alerts inside
                    // RelayConfigurationFromCloudToDevice rather than thrown here.
                    await RelayConfigurationFromCloudToDevice(firstItem.Serial, CancellationToken.None).ConfigureAwait(false);
                }
            }
        }

        //
        // Actions
        //

        protected virtual async Task EnterConfigurationMode(CancellationToken cancellationToken)
        {
            // Subscribes before entering config mode, so item changes raised during entry already
            // reach this view model.
            configurationHandler.ConfigurationItemChanged += ConfigurationHandler_ConfigurationItemChanged;
            configurationHandler.OnShowResolveDialog += ConfigurationHandler_OnShowResolveDialog;

            var loginResult = await configModeHandler.EnterConfigMode(cancellationToken).ConfigureAwait(false);

            // On PasswordRequired, runs the password prompt and retries EnterConfigMode once. A
            // failed prompt throws, and a second PasswordRequired or any other non-Ok result falls
            // through to the throw below.
            if(loginResult == LoginResult.PasswordRequired)
            {
                var passwordPromptResult = await this.EnterPasswordProtectedMode(loginModeHandler, localizer, userDialogs).ConfigureAwait(false);
                
                if(!passwordPromptResult.Success)
                {
                    throw new OperationCanceledException();
                }

                loginResult = await configModeHandler.EnterConfigMode(cancellationToken).ConfigureAwait(false);
            }

            if(loginResult != LoginResult.Ok)
            {
                throw new OperationCanceledException();
            }
        }

        protected virtual void InitializeNavigationBar()
        {
            // Tagged with the trunk, so clicking it reaches NavigationBarItemClicked at index 0
            // and repopulates the root.
            var root = new NavigationBarItemViewModel
            {
                Text = "Root",
                Tag = configurationHandler.Configuration.Trunk,
                OnClick = (vm) => NavigationBarItemClicked(vm as NavigationBarItemViewModel)
            };
            NavigationStackButtons.Add(root);
        }

        public virtual async Task ExitConfigurationMode()
        {
            if (exiting)
            {
                return;
            }

            exiting = true;
            logger.LogInformation("Exiting configuration");

            // Steps in order: stop background reads, read every parameter with progress
            // (five-minute token), save the config to cache, commit the change log, exit config
            // mode, wait for idle. The first exception skips all later steps, is only logged, and
            // the dialog is still disposed. With IsPhony set, only ExitConfigMode runs.
            if(!comIf.IsPhony)
            {
                
                var progressDialog = userDialogs.Loading();

                try
                {
                    await configurationHandler.StopBackgroundParameterReadFromDevice();

                    // Resets the bar before the full read, whose callback then reports progress
                    // from the device read.
                    progressDialog.PercentComplete = 0;

                    using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(5)))
                    {
                        await configurationHandler.ReadAllParametersFromDevice(
                        (int progress) =>
                        {
                            progressDialog.PercentComplete = progress;
                        },
                            cts.Token).ConfigureAwait(false);
                    }

                    // Saved only after the full read succeeds; if the read throws, the cache save,
                    // the change-log commit and ExitConfigMode are all skipped.
                    configurationHandler.SaveConfigToCacheService();
                    changeLogFileSystemCache.Commit();

                    progressDialog.Title = localizer["EXITING_CONFIGURATION_MODE"];
                    await configModeHandler.ExitConfigMode().ConfigureAwait(false);

                    progressDialog.Title = localizer["WAITING_FOR_UNIT_TO_RESPOND"];
                    await idleModeService.WaitTillIdle().ConfigureAwait(false);
                }
                catch(Exception e)
                {
                    logger.LogError(e);
                }
                finally
                {
                    progressDialog?.Dispose();
                }
                
            }
            else
            {
                await configModeHandler.ExitConfigMode().ConfigureAwait(false);
            }


            // Reached on every path except the early return on exiting, including after a logged
            // failure, so the screen always closes.
            messengerHub.PublishAsync(this, new PopViewModelMessage());
        }

        public async void OnExecuteReplace()
        {
            logger.LogDebug("OnExecuteReplace");

            // Numeric prompt for the serial number of the unit whose configuration should be
            // fetched; a cancelled prompt returns without changes.
            PromptResult result = await userDialogs.PromptAsync(new PromptConfig
            {
                Text = "",
                Title = localizer["REPLACE_UNIT"],
                Message = localizer["REPLACE_UNIT_DESCRIPTION"],
                OkText = localizer["GET_CONFIGURATION"],
                CancelText = localizer["CANCEL"],
                InputType = InputType.Number,
                IsCancellable = true
            });

            if (!result.Ok)
            {
                return;
            }

            // Left-pads to six digits, so "4217" becomes "004217"; input of six or more characters
            // is left unchanged.
            var sn = result.Text.PadLeft(6, '0');

            if(!comIf.IsPhony)
            {
                logger.LogInformation("Replacing configuration from cloud, by serial number");
                // Together with the delay at the start of RelayConfigurationFromCloudToDevice, 400
                // ms pass before the relay begins. With IsPhony set, nothing happens after the
                // prompt.
                await Task.Delay(200);
                await RelayConfigurationFromCloudToDevice(sn, CancellationToken.None).ConfigureAwait(false);

                // Broadcasts the updated DeviceInfo only when it no longer reports a pending
                // configuration after the relay.
                if (!device.DeviceInfo.HasPendingConfiguration)
                {
                    messengerHub.PublishAsync(this, new DeviceInfoUpdatedMessage(device.DeviceInfo));
                }
            }
        }

        public void OnSearchClicked()
        {
            // Pushes the search view model with no parameter; this screen stays on the stack
            // underneath.
            messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(DeviceConfigSearchViewModel), PushSettings.None, null));
        }

        public void OnConfigDebugClicked()
        {
            messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(DebugConfig.ConfigDebugViewModel), PushSettings.None, null));
        }

        public async Task RelayConfigurationFromCloudToDevice(string serial, CancellationToken cancellationToken)
        {
            // Reports errors as alerts instead of throwing, so callers cannot tell success from
            // failure. The progress dialog is disposed by the using block before any alert
            // appears.
            await Task.Delay(200);
            try
            {
                using (var progressDialog = userDialogs.Progress(localizer["SYNCHRONIZING"]))
                {
                    await configurationHandler.RelayConfigurationFromCloudToDevice(serial, cancellationToken, (int progress) =>
                    {
                        progressDialog.PercentComplete = progress;
                    }).ConfigureAwait(false);
                }
            }
            catch(FailedRequestException e)
            {
                string alertMessage = "";
                switch (e.StatusCode)
                {
                    
                    // A 404 becomes a "not found" message and a 403 an "access denied" message,
                    // each formatted with the serial. Any other status is logged as a warning and
                    // its raw exception message is shown.
                    case HttpStatusCode.NotFound:
                        alertMessage = String.Format(localizer["COULD_NOT_FIND_A_DEVICE_WITH_SERIALNUMBER"], serial);
                        break;
                    case HttpStatusCode.Forbidden:
                        alertMessage = String.Format(localizer["YOU_DO_NOT_HAVE_ACCESS_TO_DEVICE_WITH_SERIALNUMBER"], serial);
                        break;
                    default:
                        logger.LogWarning(e, $"unhandled status code {e.StatusCode}");
                        alertMessage = e.Message;
                        break;
                }
                await userDialogs.AlertAsync(alertMessage, localizer["ERROR"]);
            }
            catch (Exception e)
            {
                // Any other failure is logged and its message shown in an untitled alert.
                logger.LogError(e);
                await userDialogs.AlertAsync(e.Message);
            }
        }
        
        //
        // Reset configuration
        //

        public async void OnExecuteReset()
        {
            // Any exception from PromptFactoryReset is rethrown inside this async void method and
            // reaches the synchronization context, not the caller.
            await PromptFactoryReset().ConfigureAwait(false);
        }

        public async void OnExecuteResetPassword()
        {
            await PromptPasswordReset().ConfigureAwait(false);
        }

        protected async Task PromptPasswordReset()
        {
            // Does nothing unless the handler reports that the password can be reset.
            if(!configurationHandler.IsPasswordResetable)
            {
                return;
            }

            
            if (await userDialogs.ConfirmAsync(localizer["RESET_PASSWORD_DESCRIPTION"], localizer["RESET_PASSWORD"], localizer["RESET"], localizer["CANCEL"]))
            {
                try
                {
                    // The token source has no timeout; a cancellation is swallowed silently, while
                    // other exceptions propagate to OnExecuteResetPassword.
                    using (var cts = new CancellationTokenSource())
                    {
                        await configurationHandler.ResetPassword(cts.Token).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException) { }
            }
        }

        protected async Task PromptFactoryReset()
        {
            // Without factory default options, a plain confirm leads to ResetConfiguration with a
            // null parameter. With IsPhony set and an SL6 product, the navigation first jumps back
            // to root.
            if (configurationHandler.FactoryDefaultOptions == null)
            {

                if (await userDialogs.ConfirmAsync(localizer["RESET_CONFIGURATION_TO_FACTORY_DEFAULT"], localizer["RESET_CONFIGURATION"], localizer["RESET"], localizer["CANCEL"]))
                {
                    if (comIf.IsPhony)
                    {
                        if(device.DeviceInfo.ProductInfo.Id == SL6.ID)
                        {
                            GotoRoot();
                        }
                    }
                    ResetConfiguration();
                }

            }
            else
            {
                // Each option is labelled with the localized Name of its
                // FactoryDefaultOptionAttribute. Picker index N maps back to the Nth option
                // through ElementAt, which re-runs this lazy query in the same order.
                var options = configurationHandler.FactoryDefaultOptions
                    .Select((o) =>
                    {
                        var attribute = o.GetAttribute<Services.DeviceConfiguration.FactoryDefaultOptionAttribute>();
                        return new Tuple<object, string>(o, localizer[attribute.Name]);
                    });

                // The first option is preselected; cancelling the picker leaves the configuration
                // untouched.
                var result = await userDialogs.PickerDialog(localizer["RESET_CONFIGURATION"], options.Select(o => o.Item2), localizer["CANCEL"], selectedIndex: 0);

                if (result.Ok)
                {
                    var option = options.ElementAt(result.Index);
                    ResetConfiguration(option.Item1);
                }
            }
            
        }

        /// <summary>
        /// Async void, so PromptFactoryReset returns without waiting for the reset. The loading
        /// dialog covers FactoryDefault, which runs with no cancellation. Success or failure is
        /// reported by toast, and a failure is also logged rather than rethrown.
        /// </summary>
        protected async void ResetConfiguration(object param = null)
        {
            logger.LogInformation("Reset configuration to factory default");
            using (userDialogs.Loading(localizer["LOADING"] + Environment.NewLine + Environment.NewLine + localizer["PLEASE_WAIT_MAY_TAKE_30_SECONDS"]))
            {
                try
                {
                    await configurationHandler.FactoryDefault(CancellationToken.None, param).ConfigureAwait(false);
                    userDialogs.Toast(localizer["CONFIGURATION_RESTORED"]);
                }
                catch(Exception e)
                {
                    logger.LogError(e, "Failed to reset configuration: " + e.Message);
                    userDialogs.Toast(localizer["FAILED_TO_RESET_CONFIGURATION"]);
                }
            }
        }

        //
        // Navigation
        //
        private void NavigationBarItemClicked(NavigationBarItemViewModel item)
        {
            logger.LogDebug("Item clicked: " + item.Text);
            // Only GroupControl tags act; a click on any other tag is just logged. Example: with
            // stack [Root, A, B] showing B, clicking A (index 1) trims B and calls
            // PopulateSubgroup(A) with error dialogs enabled.
            if(item.Tag is GroupControl group)
            {
                if (group == configurationHandler.CurrentGroup)
                {
                    // if current group is clicked, do not do anything
                    return;
                }

                int index = NavigationStackButtons.IndexOf(item);
                TrimNavigationBarEnd(index);

                if (index == 0)
                {
                    PopulateRoot();
                }
                else
                {
                    PopulateSubgroup(group);
                }
            }
        }

        private void TrimNavigationBarEnd(int startingIndex)
        {
            // Removes from the end down to, but not including, startingIndex. Example: Count 4 and
            // startingIndex 1 remove indices 3 and 2.
            for (int i = NavigationStackButtons.Count - 1; i > startingIndex; i--)
            {
                NavigationStackButtons.RemoveAt(i);
            }
        }

        private void GotoRoot()
        {
            // Drops every button above the root, then shows the trunk; the Count check only skips
            // an empty loop.
            if (NavigationStackButtons.Count > 1)
            {
                for (int i = NavigationStackButtons.Count - 1; i > 0; i--)
                {
                    NavigationStackButtons.RemoveAt(i);
                }
            }
            PopulateRoot();
        }

        /// <summary>
        /// Async void handler attached to each item view model that supports change notification.
        /// Any property change raises ItemUpdated with the item's current index in Items, skipped
        /// once the item has left Items.
        /// </summary>
        private async void ConfigurationItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is IConfigItemViewModel configItem)
            {
                logger.LogDebug("DeviceConfigViewModel. Configitem property updated", new { configItem.ConfigurationItem.Id, configItem.ConfigurationItem.Synchronized });
                var id = Items.IndexOf(configItem);
                if (id >= 0)
                {
                    ItemUpdated(this, new ItemUpdatedEventArgs(id));
                }

                // A bookmark toggle rebuilds the full set of bookmarked and visible parameters
                // across Trunk.ItemsAndSubitems and saves that whole set, not just the toggled
                // item.
                if(e.PropertyName == "IsBookmarked")
                {
                    var bookmarked = configurationHandler.Configuration.Trunk.ItemsAndSubitems.Where((item) =>
                    {
                        if (item is ParameterBaseControl pbc && pbc.IsBookmarked && pbc.IsVisible)
                        {
                            return true;
                        }
                        return false;
                    }).Cast<ParameterBaseControl>().Select((item) => new DeviceConfigBookmarksModel
                    {
                        ParameterId = item.ParameterId
                    });
                    await configurationHandler.SaveBookmark(bookmarked);
                }
            }
        }
            
        //
        // Stack operations
        //

        protected void PushGroup(string name, object tag)
        {
            // Receives group items' open requests as the callback passed in CreateItemViewModel.
            // Afterwards the trunk is shown with error dialogs, while any other group or non-group
            // tag is populated with ignoreErrorDiag set.
            this.NavigationStackButtons.Add(new NavigationBarItemViewModel
            {
                Text = name,
                Tag = tag,
                OnClick = (vm) => NavigationBarItemClicked(vm as NavigationBarItemViewModel)
            });
            
            if(tag is GroupControl gc)
            {
                if(gc == configurationHandler.Configuration.Trunk)
                {
                    PopulateSubgroup(tag);
                }
                else
                {
                    PopulateSubgroup(tag, true);
                }
            }
            else
            {
                PopulateSubgroup(tag, true);
            }
        }

        public bool PopGroup()
        {

            // Returns false when only the root button remains, so callers can fall back, for
            // example to exiting.
            if (this.NavigationStackButtons.Count <= 1)
            {
                return false;
            }

            // Example: [Root, A, B] becomes [Root, A]. GroupDidPop receives A's tag, the handler's
            // ignoreErrorDialog is set, and A is repopulated with ignoreErrorDiag; popping [Root,
            // A] instead calls PopulateRoot.
            this.NavigationStackButtons.Remove(this.NavigationStackButtons.Last());

            NavigationBarItemViewModel newGroupItem = this.NavigationStackButtons.Last();
            GroupDidPop(newGroupItem.Tag);

            if (this.NavigationStackButtons.Count == 1)
            {
                PopulateRoot();
            }
            else
            {
                configurationHandler.ignoreErrorDialog = true;
                PopulateSubgroup(newGroupItem.Tag, true);
            }
            return true;
        }

        private bool RemoveGroup()
        {
            // Same steps as PopGroup without the count guard or the ignoreErrorDialog flag. At
            // least two buttons must exist, because Last() on an emptied stack throws
            // InvalidOperationException.
            this.NavigationStackButtons.Remove(this.NavigationStackButtons.Last());
            NavigationBarItemViewModel newGroupItem = this.NavigationStackButtons.Last();
            GroupDidPop(newGroupItem.Tag);

            if (this.NavigationStackButtons.Count == 1)
            {
                PopulateRoot();
            }
            else
            {
                PopulateSubgroup(newGroupItem.Tag, true);
            }
            return true;
        }

        /// <summary>
        /// Hook for subclasses. It is called after the stack has shrunk but before Items is
        /// repopulated, with the tag of the new top button.
        /// </summary>
        protected virtual void GroupDidPop(object newGroup)
        {
        }
        
        //
        // Populating items
        //

        protected virtual void PopulateRoot()
        {
            // Virtual entry point for showing the trunk; it goes through PopulateSubgroup with
            // error dialogs enabled.
            PopulateSubgroup(configurationHandler.Configuration.Trunk);
        }

        /// <summary>
        /// Async void, so callers continue before population finishes if GetGroupReady yields.
        /// Order: block clicks, clear Items, enter the group, insert the current group's visible
        /// items, unblock clicks.
        /// </summary>
        protected async void PopulateSubgroup(object obj, bool ignoreErrorDiag = false)
        {
            this.isBlockingClick = true;
            ClearItems();
            await GetGroupReady(obj, ignoreErrorDiag);
            PopulateCurrentGroup();
            this.isBlockingClick = false;

            // Calls OnFixed on the trunk's visible top-level items, whichever group is on screen.
            // Items that are not ParameterBaseControl always count as visible.
            foreach(var item in configurationHandler.Configuration.Trunk.Items.Where((item) =>
            {
                if (item is ParameterBaseControl pbc)
                {
                    return pbc.IsVisible;
                }
                return true;
            }))
            {
                item.OnFixed();
            }
        }

        private void InsertItemIfNonexistent(ConfigurationItem ci)
        {
            // Matches by ConfigurationItem reference among ConfigItemViewModelBase entries, so a
            // second insert of the same item is only traced and skipped.
            var items = Items.Where((x) => x is ConfigItemViewModelBase).Select((x) => (ConfigItemViewModelBase)x);
            var vm = items.Where((x) => x.ConfigurationItem == ci)?.FirstOrDefault();

            if (vm != null)
            {
                logger.LogTrace($"Item exists already. Type: {ci.GetType()}, ID: {ci.Id}");
                return;
            }

            // Search for the next closest item to determine insert position
            int position = -1;
            // Insert position is the first existing view model with a strictly greater Position.
            // Example: with positions 1, 3, 7, an item at 5 goes to index 2, before 7, while an
            // item at 7 or higher is appended. This relies on Items already being in Position
            // order.
            var viewModel = items.Where((x) => x.ConfigurationItem.Position > ci.Position).FirstOrDefault();
            if (viewModel != null)
            {
                position = Items.IndexOf(viewModel);
            }

            var ivm = CreateItemViewModel(ci);

            if (ivm is INotifyPropertyChanged vm2)
            {
                if (position < 0)
                {
                    logger.LogTrace($"Item add. Type: {ci.GetType()}, ID: {ci.Id}");
                    Items.Add(vm2);
                }
                else
                {
                    logger.LogTrace($"Item insert. Type: {ci.GetType()}, ID: {ci.Id}, Position: {position}");
                    Items.Insert(position, vm2);
                }
                // Only view models with change notification get the handler and a sorted position;
                // any other result of CreateItemViewModel is always appended.
                vm2.PropertyChanged += ConfigurationItem_PropertyChanged;
            }
            else
            {
                Items.Add(ivm);
            }
        }

        protected virtual async Task GetGroupReady(object obj, bool ignoreErrorDiag = false)
        {
            // Only a GroupControl makes the handler enter that group. With any other object, the
            // handler's CurrentGroup stays as it was, so PopulateCurrentGroup in this class shows
            // the previous group's items.
            if(obj is GroupControl group)
            {
                configurationHandler.EnterGroupAsync(group, ignoreErrorDiag);
            }
        }

        protected virtual IEnumerable<ConfigurationItem> GetCurrentItems()
        {
            // Keeps visible parameters and every non-parameter item, such as subgroups, in the
            // handler's order.
            return configurationHandler.CurrentGroup.Items.Where((item) =>
            {
                if (item is ParameterBaseControl pbc)
                {
                    return pbc.IsVisible;
                }
                return true;
            });
        }

        protected void PopulateCurrentGroup()
        {
            PopulateItems(GetCurrentItems());
        }

        protected void PopulateItems(IEnumerable<ConfigurationItem> configurationItems)
        {
            // Skips items flagged Removed. Each remaining item goes through
            // InsertItemIfNonexistent, so repeats are ignored and Position order is kept.
            foreach(var item in configurationItems.Where(x => !x.Removed).Where((x)=> x != null))
            {
                logger.LogTrace($"Populate item. Type: {item.GetType()}, ID: {item.Id}");
                InsertItemIfNonexistent(item);
            }
        }

        protected void ClearItems()
        {
            PrepareClearItems?.Invoke(this, EventArgs.Empty);
            // Detach event handler to items and remove them from the collection
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                if (Items[i] is INotifyPropertyChanged vm)
                {
                    vm.PropertyChanged -= ConfigurationItem_PropertyChanged;

                    if(vm is IDisposable d)
                    {
                        d.Dispose();
                    }

                    if(vm is IConfigItemViewModel ci)
                    {
                        logger.LogTrace($"ClearItems remove. Type: {ci.ConfigurationItem.GetType()}, ID: {ci.ConfigurationItem.Id}");
                    }
                }
                Items.RemoveAt(i);
            }
        }

        public void ConfigurationHandler_ConfigurationItemChanged(object sender, ConfigurationItemEventArgs args)
        {
            ConfigurationItem ci = args.Item;
            // Ignores changes to items outside the current group, because only that group's items
            // are in Items.
            if (ci.Parent != configurationHandler.CurrentGroup)
            {
                return;
            }

            switch (args.Event)
            {
                case ConfigurationItemEventArgs.EventType.Added:
                    logger.LogTrace($"Item added event. Type: {ci.GetType()}, ID: {ci.Id}");
                    // Added items go through the same duplicate check and Position-ordered insert
                    // as normal population.
                    InsertItemIfNonexistent(ci);
                    break;
                case ConfigurationItemEventArgs.EventType.Removed:
                    logger.LogTrace($"Item removed event. Type: {ci.GetType()}, ID: {ci.Id}");
                    // A removed item's view model is found by reference, detached, disposed and
                    // dropped; if none exists, nothing happens. Event types other than Added and
                    // Removed are ignored.
                    ConfigItemViewModelBase viewModel = Items.Where((x) => x is ConfigItemViewModelBase).Where((x) => ((ConfigItemViewModelBase)x).ConfigurationItem == ci)?.FirstOrDefault() as ConfigItemViewModelBase;
                    if (viewModel != null)
                    {
                        logger.LogTrace($"Item remove. Type: {ci.GetType()}, ID: {ci.Id}");
                        viewModel.PropertyChanged -= ConfigurationItem_PropertyChanged;
                        viewModel?.Dispose();
                        Items.Remove(viewModel);
                    }
                    break;
            }
        }

        //
        // Child item population
        //

        protected object CreateItemViewModel(ConfigurationItem configurationItem)
        {

            // Cases are tried top to bottom. Any ParameterBaseControl not matched by an earlier
            // case becomes a StringValueParamViewModel, and any other type throws
            // ArgumentException, which propagates out of InsertItemIfNonexistent.
            switch (configurationItem)
            {
                case GroupControl group:
                    // Receives PushGroup as its callback, which adds a navigation button and
                    // populates that group.
                    return new ItemGroupViewModel(configurationHandler, localizer, group, PushGroup);
                case BoolControl box:
                    return new BoolValueParamViewModel(configurationHandler, localizer, box);
                case BitMaskControl bitMask:
                    return new BitMaskValueParamViewModel(configurationHandler, localizer, bitMask, messengerHub, userDialogs);
                case OptionsControl options:
                    return new SelectValueParamViewModel(configurationHandler, localizer, options, userDialogs);
                case SoundFileIndexControl soundFileIndexControl:
                    return new SoundValueParamViewModel(configurationHandler, localizer, soundFileIndexControl, deviceSoundIndexService, messengerHub);
                case ColorPickerControl colorPickerControl:
                    return new ColorPickerParamViewModel(configurationHandler, localizer, colorPickerControl, messengerHub);
                case ParameterBaseControl oldParameterListItem:
                    return new StringValueParamViewModel(configurationHandler, localizer, oldParameterListItem, userDialogs);
                default:
                    throw new ArgumentException();
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Disposes the base first, then the semaphore. It then detaches the resolve-dialog
            // handler and disposes the resolve view model if one was assigned.
            base.Dispose(disposing);
            groupLoadingSemaphore.Dispose();

            configurationHandler.OnShowResolveDialog -= ConfigurationHandler_OnShowResolveDialog;
            DeviceConfigResolveViewModel?.Dispose();
        }
    }
}
