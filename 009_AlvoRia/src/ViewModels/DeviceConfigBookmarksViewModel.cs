/*
 * Shows the device configuration parameters the user has bookmarked, and keeps that list in step
 * with the device and with the user's edits. OnPrepare enters configuration mode with a one-minute
 * timeout. RefreshBookmarks rebuilds the list from the configuration trunk, then reads the values
 * from the device and retries failed reads once. bookmarkConfigItems and ViewModelItems are
 * parallel lists: index i in one matches index i in the other, and the property-change handler
 * relies on this to report updates and deletions by position. ExitConfigurationMode leaves
 * configuration mode once and publishes a message to pop this view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using AlvoRia.ComInterfaces;
using AlvoRia.Messages;
using AlvoRia.Models.DeviceConfig;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceIdleMode;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.Email;
using AlvoRia.Services.IO;
using AlvoRia.Services.ModeHandler;
using AlvoRia.Services.Settings;
using AlvoRia.Services.User;
using AlvoRia.ViewModels.BitMaskPicker;
using AlvoRia.ViewModels.DeviceConfiguration;

namespace AlvoRia.ViewModels
{
    [ViewModelPresentation(PrimaryTextKey = "CONFIGURATION_BOOKMARKS", SubTextKey = "CONFIGURATION_BOOKMARKS_DESCRIPTION", Image = "ic_feature_config")]
    public class DeviceConfigBookmarksViewModel : DeviceConfigViewModel
    {
        private List<ConfigurationItem> bookmarkConfigItems;
        /// <summary>
        /// The empty delegate means OnItemUpdated always has a subscriber, so Invoke can be called
        /// without a null check.
        /// </summary>
        public event ItemUpdatedEventHandler OnItemUpdated = delegate { };
        public event EventHandler<int> OnItemDeleted;
        public event EventHandler OnItemsUpdated;

        public List<object> ViewModelItems { get; private set; }

        public string DeviceConfigBookmarksDefaultText => localizer["DEVICE_CONFIG_BOOKMARKS_DEFAULT_TEXT"];
        public string Title => localizer["CONFIGURATION_BOOKMARKS"];
        /// <summary>
        /// True only when ViewModelItems is non-null and holds at least one entry; a null list
        /// gives null &gt; 0, which is false.
        /// </summary>
        public bool ShowPlaceholder { get => ViewModelItems?.Count > 0; }
        public DeviceConfigBookmarksViewModel(IDeviceSoundIndexService deviceSoundIndexService, IConfigModeService configModeHandler, ILoginModeService loginModeHandler, ConfigurationHandler configurationHandler, ILocalizer localizer, IMessengerHub messengerHub, IIdleModeService idleModeService, IEConnectMobileClientApi eConnectApi, ILogger logger, IUserDialogs userDialogs, IComIf comIf, IProduct device, IChangeLogFileSystemCache changeLogFileSystemCache, ISettingsService settingsService, IFileSystemService fileSystemService, IUserService userService, IEmailService emailService, BitMaskPickerViewModel bitMaskPickerViewModel, ColorPickerViewModel colorPickerViewModel, IndexFileBrowserViewModel indexFileBrowserViewModel)
                                                    : base(deviceSoundIndexService, configModeHandler, loginModeHandler, configurationHandler, localizer, messengerHub, idleModeService, eConnectApi, logger, userDialogs, comIf, device, changeLogFileSystemCache, settingsService, fileSystemService, userService, emailService, bitMaskPickerViewModel, colorPickerViewModel, indexFileBrowserViewModel)
        {
            this.configurationHandler = configurationHandler;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
            this.logger = logger;
            this.userDialogs = userDialogs;
            this.deviceSoundIndexService = deviceSoundIndexService;
            this.fileSystemService = fileSystemService;
            this.userService = userService;
            // Both lists start empty, so ShowPlaceholder, the cleanup in PopulateItems and Dispose
            // have a list to work on before the first refresh.
            this.bookmarkConfigItems = new List<ConfigurationItem>();
            ViewModelItems = new List<object>();
        }

        protected override async void OnPrepare()
        {
            try
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1)))
                {
                    // If the one-minute token cancels, or entering throws
                    // OperationCanceledException for another reason, the catch below shows a toast
                    // and leaves the view.
                    await EnterConfigurationMode(cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                userDialogs.Toast(localizer["FAILED_TO_ENTER_MODE"]);
                // Waits one second after the toast before publishing the pop message.
                await Task.Delay(1000);
                messengerHub.PublishAsync(this, new PopViewModelMessage());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task RefreshBookmarks()
        {
            try
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1)))
                {
                    // The list is rebuilt before OnItemsUpdated is raised, so subscribers read the
                    // new ViewModelItems while values are still being read from the device.
                    PopulateItems();
                    OnItemsUpdated?.Invoke(this, EventArgs.Empty);

                    // Collects the parameter dependencies of every bookmarked item, without
                    // duplicates. The query is lazy, so it is evaluated again at each
                    // ReadGroupParams call.
                    var dependencies = bookmarkConfigItems.SelectMany(i => i.Dependencies).Where(dependency => dependency is ParameterBaseControl).Cast<ParameterBaseControl>().Distinct();
                    // This cast holds because PopulateItems keeps only ParameterBaseControl items.
                    await configurationHandler.ReadGroupParams(dependencies, bookmarkConfigItems.Cast<ParameterBaseControl>(), false);

                    // ToList takes a snapshot before the state is changed. For example, if 2 of 10
                    // items come back Failed, both are set to Pending and only those 2 are read
                    // again, with the same dependencies.
                    var failedItems = bookmarkConfigItems.Where(item => item.Synchronized == Synchronized.Failed).ToList();
                    failedItems.ForEach(item => item.Synchronized = Synchronized.Pending);

                    await configurationHandler.ReadGroupParams(dependencies, failedItems.Cast<ParameterBaseControl>(), false);
                }
            }
            catch (OperationCanceledException)
            {
                userDialogs.Toast(localizer["FAILED_TO_ENTER_MODE"]);
                await Task.Delay(1000);
                messengerHub.PublishAsync(this, new PopViewModelMessage());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override async Task ExitConfigurationMode()
        {
            // The exiting flag makes repeat calls return at once; nothing in this class sets it
            // back to false.
            if (exiting)
                return;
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
                        // Because of ConfigureAwait(false), code after this await may run off the
                        // UI thread.
                        await configModeHandler.ExitConfigMode().ConfigureAwait(false);

                        progressDialog.Title = localizer["WAITING_FOR_UNIT_TO_RESPOND"];
                        await idleModeService.WaitTillIdle().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // On a real device, errors from exiting or from waiting for idle are only
                        // logged, so the pop message below is still published.
                        logger.LogError(ex);
                    }
                }
            }
            else
            {
                // A phony interface gets no progress dialog, and any exception here is not caught.
                await configModeHandler.ExitConfigMode().ConfigureAwait(false);
            }
            messengerHub.PublishAsync(this, new PopViewModelMessage());
        }

        private void PopulateItems()
        {
            // Only items that are ParameterBaseControl, bookmarked and visible are kept.
            bookmarkConfigItems = configurationHandler.Configuration.Trunk.ItemsAndSubitems.Where(item => item is ParameterBaseControl control && item.IsBookmarked && control.IsVisible).ToList();

            // Cleanup previously created items, removing Event Handlers
            ViewModelItems?.ForEach(item => ((ConfigItemViewModelBase)item).PropertyChanged -= ConfigurationItem_PropertyChanged);

            // Each view model is created in the same order as bookmarkConfigItems, which keeps the
            // two lists parallel by index.
            ViewModelItems = bookmarkConfigItems.Select(item =>
            {
                var viewModelItem = (ConfigItemViewModelBase)CreateItemViewModel(item);
                viewModelItem.PropertyChanged += ConfigurationItem_PropertyChanged;
                return viewModelItem;
            }).Cast<object>().ToList();
        }

        private async void ConfigurationItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (sender is IConfigItemViewModel viewModelItem)
                {
                    // IndexOf returns -1 when the sender is no longer in ViewModelItems.
                    var position = ViewModelItems.IndexOf(viewModelItem);
                    if (e.PropertyName == "IsBookmarked")
                    {
                        // Only un-bookmarking changes the list; setting IsBookmarked back to true
                        // does nothing here.
                        if (!viewModelItem.ConfigurationItem.IsBookmarked)
                        {
                            // Removes the same index from both lists to keep them parallel. A
                            // position of -1 makes RemoveAt throw, and the general catch logs
                            // that.
                            bookmarkConfigItems?.RemoveAt(position);
                            ViewModelItems?.RemoveAt(position);

                            // The remaining bookmarks are saved as a list of parameter ids. The
                            // projection is lazy and runs when SaveBookmark enumerates it.
                            var configBookmarkItems = bookmarkConfigItems.Cast<ParameterBaseControl>().Select(item => new DeviceConfigBookmarksModel()
                            {
                                ParameterId = item.ParameterId
                            });
                            await configurationHandler.SaveBookmark(configBookmarkItems);

                            // Notify subscribers of the removal and the removal index
                            OnItemDeleted.Invoke(this, position);
                        }
                    }
                    else if (position >= 0)
                    {
                        // Any other property change is forwarded with its position, but only when
                        // the item is still in the list.
                        OnItemUpdated.Invoke(this, new ItemUpdatedEventArgs(position));
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                // Null references are logged at debug level; every other exception is logged as an
                // error.
                logger.LogDebug(ex);
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
            }
        }

        /// <summary>
        /// Detaches this handler from each item view model that is still in the list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Unregister event handler to prevent memory leaks
            ViewModelItems?.ForEach(item => ((ConfigItemViewModelBase)item).PropertyChanged -= ConfigurationItem_PropertyChanged);
        }
    }
}
