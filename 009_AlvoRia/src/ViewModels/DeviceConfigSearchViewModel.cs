/*
 * Drives a device-parameter search screen with a saved history of recent queries. It takes a
 * snapshot of the visible parameter controls from the configuration trunk and filters them by
 * localized name or description. It wraps the matches in row view models and keeps the past
 * queries as JSON in a per-product folder. OnPrepare must run first, because it sets the file
 * paths, builds the snapshot on a worker thread and then loads the history. TrySaveSearchQuery
 * fills filteredTrunkItems, which GetFilteredItems then reads for a non-empty query. FilteredItems
 * is shared by the result and history paths and is replaced or edited in place, with events
 * telling the view what changed.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using AlvoRia.Models.DeviceConfig;
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.App;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.IO;
using AlvoRia.ViewModels.DeviceConfiguration;
using ValviMex.MessengerHub;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace AlvoRia.ViewModels
{
    public class DeviceConfigSearchViewModel : ViewModel
    {
        /// <summary>
        /// Snapshot of visible ParameterBaseControl items, taken by PopulateItems during OnPrepare;
        /// every search runs against this list rather than the live trunk.
        /// </summary>
        private List<ConfigurationItem> trunkItems;
        /// <summary>
        /// Matches for the last non-empty query, set by ReadFilteredPendingParamsFromDevice;
        /// GetFilteredItems builds row view models from it.
        /// </summary>
        private List<ConfigurationItem> filteredTrunkItems;
        /// <summary>
        /// Row view models currently subscribed to ConfigurationItem_PropertyChanged; they are
        /// unsubscribed before being replaced and in Dispose.
        /// </summary>
        private List<object> configViewModelItems;
        /// <summary>
        /// Kept in the same order as searchQueryModels, newest first, so one index addresses both
        /// lists.
        /// </summary>
        private List<DeviceConfigSearchItemViewModel> searchQueryViewModels;
        private List<DeviceConfigSearchModel> searchQueryModels;
        private ConfigurationHandler configurationHandler;
        private ILocalizer localizer;
        private IMessengerHub messengerHub;
        private ILogger logger;
        private IUserDialogs userDialogs;
        private IDeviceSoundIndexService deviceSoundIndexService;
        private IFileSystemService fileSystemService;
        private IProduct product;
        private IApp app;
        private string searchFolderPath;
        private string searchFilePath;
        /// <summary>
        /// Cancels the pending delayed save; TrySaveSearchQuery swaps in a new source on each call.
        /// </summary>
        private CancellationTokenSource searchQueryCts;

        public event EventHandler<bool>? OnRecentSearchHeaderViewUpdated;
        public event EventHandler<int>? OnItemDeleted;
        public event EventHandler<string>? OnItemClicked;
        public event EventHandler? OnItemsUpdated;
        /// <summary>
        /// Holds either row view models for a query, or history items, possibly with a header at
        /// index 0 and a footer at the end.
        /// </summary>
        public List<object>? FilteredItems { get; private set; }
        public string DeviceConfigQueryHintText => localizer["DEVICE_CONFIG_QUERY_HINT"];
        public string DeviceConfigRecentSearchesHeader => localizer["DEVICE_CONFIG_RECENT_SEARCHES"];
        public string DeviceConfigClearSearchHistoryBtnText => localizer["DEVICE_CONFIG_CLEAR_SEARCH_HISTORY_BTN_TEXT"];
        public bool ShowHeader => searchQueryViewModels?.Count > 0;
        /// <summary>
        /// True when FilteredItems has at least one entry; a null list yields false.
        /// </summary>
        public bool ShowPlaceholder => FilteredItems?.Count > 0;

        public delegate void ItemUpdatedEventHandler(object sender, ItemUpdatedEventArgs e);
        public event ItemUpdatedEventHandler OnItemUpdated = delegate { };

        public DeviceConfigSearchViewModel(IDeviceSoundIndexService deviceSoundIndexService,
                                           ConfigurationHandler configurationHandler,
                                           ILocalizer localizer,
                                           IMessengerHub messengerHub,
                                           ILogger logger,
                                           IUserDialogs userDialogs,
                                           IFileSystemService fileSystemService,
                                           IProduct product,
                                           IApp app)
        {
            this.configurationHandler = configurationHandler;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
            this.logger = logger;
            this.userDialogs = userDialogs;
            this.deviceSoundIndexService = deviceSoundIndexService;
            this.fileSystemService = fileSystemService;
            this.product = product;
            this.app = app;
            trunkItems = new List<ConfigurationItem>();
            searchQueryViewModels = new List<DeviceConfigSearchItemViewModel>();
            searchQueryModels = new List<DeviceConfigSearchModel>();
            FilteredItems = new List<object>();
            searchQueryCts = new CancellationTokenSource();
        }

        protected override async void OnPrepare()
        {
            // The history file is named after the product, so each product keeps its own list of
            // recent queries.
            searchFolderPath = fileSystemService.GetDeviceConfigSearchFolderPath(product.DeviceInfo.ProductInfo.Name);
            searchFilePath = $"{searchFolderPath}/{product.DeviceInfo.ProductInfo.Name}.json";
            // The item scan runs off the calling thread; stored history is loaded on it.
            // OnItemsUpdated is raised after both steps have finished.
            await Task.Run(() =>
            {
                PopulateItems();
            });
            await PopulateStoredSearchReferences();
            OnItemsUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void PopulateItems()
        {
            // Only visible ParameterBaseControl items are kept; this is the only place the
            // snapshot is refreshed.
            trunkItems = configurationHandler.Configuration.Trunk.ItemsAndSubitems.Where(item => item is ParameterBaseControl && ((ParameterBaseControl)item).IsVisible).ToList();
        }

        /// <summary>
        /// Forwards a row's property change to the view by its position in FilteredItems. On a
        /// bookmark change it saves the full bookmark set. It is async void, so every exception
        /// must be caught here: null references are logged at debug level and others at error
        /// level.
        /// </summary>
        private async void ConfigurationItem_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
        {
            try
            {
                if (sender is IConfigItemViewModel senderVm)
                {
                    // Gives -1 when the row is no longer shown, for example after a newer query
                    // replaced FilteredItems; then no update is raised.
                    int index = FilteredItems.IndexOf(senderVm);
                    if (index >= 0)
                    {
                        OnItemUpdated.Invoke(this, new ItemUpdatedEventArgs(index));
                    }
                    if (e.PropertyName == "IsBookmarked")
                    {
                        // Collects bookmarks across the whole trunk, not just the search results,
                        // so saving does not drop bookmarks outside the current query.
                        var bookmarkedItems = configurationHandler.Configuration.Trunk.ItemsAndSubitems
                            .Where(item => { return item is ParameterBaseControl descriptionItem && descriptionItem.IsBookmarked && descriptionItem.IsVisible ? true : false; })
                            .Cast<ParameterBaseControl>()
                            .Select(item => new DeviceConfigBookmarksModel() { ParameterId = item.ParameterId });

                        await configurationHandler.SaveBookmark(bookmarkedItems);
                    }
                }
            }

            catch (NullReferenceException ex)
            {
                logger.LogDebug(ex);
            }
            catch (Exception exception)
            {
                logger.LogError(exception);
            }
        }

        /// <summary>
        /// The lowered query is only tested for emptiness. A non-empty query rebuilds rows from
        /// filteredTrunkItems. An empty or null query lists the stored history, with a header and
        /// footer only when includeHeaderFooter is set.
        /// </summary>
        public List<object> GetFilteredItems(string? searchQuery, bool includeHeaderFooter = false)
        {
            var query = searchQuery?.ToLower();
            FilteredItems = new List<object>();

            if (query != null && query.Length > 0)
            {
                // Unhooks the previous rows so that stale view models stop raising OnItemUpdated.
                configViewModelItems?.ForEach(item => (item as ConfigItemViewModelBase).PropertyChanged -= ConfigurationItem_PropertyChanged);
                configViewModelItems = filteredTrunkItems.Select(item => { ConfigItemViewModelBase vm = CreateItemViewModel(item) as ConfigItemViewModelBase; vm.PropertyChanged += ConfigurationItem_PropertyChanged; return vm; }).Cast<object>().ToList();
                FilteredItems = configViewModelItems;
                // Hands the current matches to the configuration handler along with the rows.
                configurationHandler.Configuration.SearchConfigItems = filteredTrunkItems;
            }
            else
            {
                FilteredItems?.AddRange(searchQueryViewModels);
                if (includeHeaderFooter)
                {
                    TryAddSearchRecentHeaderFooterItems();
                }
            }

            return FilteredItems;
        }

        /// <summary>
        /// Adds decoration only when at least one history item is present. For example, with two
        /// stored queries the list becomes [header, q1, q2, footer], and tapping the footer clears
        /// the whole history.
        /// </summary>
        private void TryAddSearchRecentHeaderFooterItems()
        {
            if (FilteredItems?.Where(item => { return item is DeviceConfigSearchItemViewModel ? true : false; }).Count() > 0)
            {
                FilteredItems?.Insert(0, new DeviceConfigSearchHeaderViewModel(DeviceConfigRecentSearchesHeader));
                DeviceConfigSearchFooterViewModel deviceConfigSearchFooterViewModel = new(DeviceConfigClearSearchHistoryBtnText)
                {
                    OnItemClicked = () =>
                    {
                        ClearSearchHistory();
                    }
                };
                FilteredItems.Add(deviceConfigSearchFooterViewModel);
            }
        }

        /// <summary>
        /// On first use the history file does not exist yet. The read then throws, the error is
        /// logged and the history stays empty, because FilteredItems was already reset.
        /// </summary>
        private async Task PopulateStoredSearchReferences()
        {
            try
            {
                FilteredItems = new List<object>();
                // Creates the folder if it is missing; the call does nothing when the folder is
                // already there.
                Directory.CreateDirectory(searchFolderPath);
                string jsonData = await File.ReadAllTextAsync(searchFilePath);
                searchQueryModels = JsonConvert.DeserializeObject<List<DeviceConfigSearchModel>>(jsonData);
                searchQueryViewModels = searchQueryModels.Select(
                    item => new DeviceConfigSearchItemViewModel(item.QueryName)).ToList();
                FilteredItems?.AddRange(searchQueryViewModels);

                // Wires each loaded item so that deleting it updates the lists and the file, and
                // tapping it raises OnItemClicked with its query.
                searchQueryViewModels.ForEach(item =>
                {
                    item.OnItemDeleted = (DeviceConfigSearchItemViewModel queryViewModel) =>
                    {
                        DeleteSearchQuery(queryViewModel);
                    };
                    item.OnItemClicked = (string queryName) =>
                    {
                        OnItemClicked?.Invoke(this, queryName);
                    };
                });

                // On iOS the header and footer go into the list right away; on other platforms
                // they appear only when GetFilteredItems is asked for them.
                if (app.Platform == PlatformType.IOS)
                {
                    TryAddSearchRecentHeaderFooterItems();
                }
                OnRecentSearchHeaderViewUpdated?.Invoke(this, searchQueryViewModels.Count > 0);
            }
            catch (Exception exception)
            {
                logger.LogError(exception);
            }
        }

        /// <summary>
        /// Case-insensitive substring match on the localized name or description. Removed items,
        /// invisible items and those with ParameterId 0 are excluded. For example, "VOL" matches a
        /// localized name "Volume level".
        /// </summary>
        private List<ConfigurationItem> GetFilteredTrunkItems(string? query)
        {
            return trunkItems.Where(item => item is ParameterBaseControl).Where(item =>
            {
                if (item is ParameterBaseControl descriptionItem && !descriptionItem.Removed && descriptionItem.ParameterId != 0 && descriptionItem.IsVisible)
                {
                    var localizedDescription = localizer[descriptionItem.Description];
                    var localizedName = localizer[descriptionItem.Name];
                    if ((localizedName?.ToLower().Contains(query.ToLower()) == true) || localizedDescription?.ToLower().Contains(query.ToLower()) == true)
                    {
                        return true;
                    }
                }
                return false;
            }).ToList();
        }

        /// <summary>
        /// Reads the matched parameters and their dependencies from the device. Items whose sync
        /// failed are marked Pending and read once more. An empty or null query instead stops the
        /// background read.
        /// </summary>
        private async void ReadFilteredPendingParamsFromDevice(string? query)
        {
            if (query?.Length > 0)
            {
                filteredTrunkItems = GetFilteredTrunkItems(query);

                // Distinct ensures a dependency shared by several matches is requested only once.
                var dependencies = filteredTrunkItems.SelectMany(i => i.Dependencies).Where(dependency => dependency is ParameterBaseControl).Cast<ParameterBaseControl>().Distinct();
                await configurationHandler.ReadGroupParams(dependencies, filteredTrunkItems.Cast<ParameterBaseControl>(), false);
                var pendingItems = filteredTrunkItems.Where(item => item.Synchronized == Synchronized.Failed).ToList();
                pendingItems.ForEach(item =>
                {
                    item.Synchronized = Synchronized.Pending;
                });
                await configurationHandler.ReadGroupParams(dependencies, pendingItems.Cast<ParameterBaseControl>(), false);
            }
            else
            {
                await configurationHandler.StopBackgroundParameterReadFromDevice();
            }
        }

        /// <summary>
        /// Each call restarts a 5000 ms timer, so only a query left unchanged for 5 s is saved. For
        /// example, "vo" followed by "vol" one second later cancels the first timer, and "vol" is
        /// saved 5 s after the last call.
        /// </summary>
        public void TrySaveSearchQuery(string? query)
        {
            try
            {
                ReadFilteredPendingParamsFromDevice(query);
                // Exchange installs the new source and returns the old one, which is cancelled.
                // The old delay then ends as canceled, and OnlyOnRanToCompletion skips its save.
                Interlocked.Exchange(ref searchQueryCts, new CancellationTokenSource()).Cancel();
                Task.Delay(TimeSpan.FromMilliseconds(5000), searchQueryCts.Token).ContinueWith(t =>
                {
                    SaveSearchQuery(query);
                },
                CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());

                // The recent-searches header is shown only while the query is empty and the
                // history is not.
                OnRecentSearchHeaderViewUpdated?.Invoke(this, query.Length <= 0 && searchQueryViewModels.Count > 0);
            }
            catch (Exception exception)
            {
                logger.LogError(exception);
            }
        }

        /// <summary>
        /// Skips the query when it is empty or when its trimmed form is already stored. For
        /// example, "vol " is not added when "vol" exists. A new query goes to the front of both
        /// lists, and the whole file is rewritten.
        /// </summary>
        public void SaveSearchQuery(string? query)
        {
            try
            {
                var filteredItemNames = searchQueryViewModels.Select(item => item.QueryName);
                if (query.Length > 0 && !filteredItemNames.Contains(query.Trim()))
                {
                    DeviceConfigSearchItemViewModel deviceConfigSearchItemViewModel = new DeviceConfigSearchItemViewModel(query);
                    deviceConfigSearchItemViewModel.OnItemDeleted = (DeviceConfigSearchItemViewModel queryViewModel) =>
                    {
                        DeleteSearchQuery(queryViewModel);
                    };
                    deviceConfigSearchItemViewModel.OnItemClicked = (string queryName) =>
                    {
                        OnItemClicked?.Invoke(this, queryName);
                    };
                    DeviceConfigSearchModel deviceConfigSearchModel = new()
                    {
                        QueryName = query
                    };
                    searchQueryViewModels.Insert(0, deviceConfigSearchItemViewModel);
                    searchQueryModels.Insert(0, deviceConfigSearchModel);
                    Directory.CreateDirectory(searchFolderPath);
                    var jsonData = JsonConvert.SerializeObject(searchQueryModels);
                    File.WriteAllText(searchFilePath, jsonData);
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception);
            }
        }

        /// <summary>
        /// The two indices differ when a header sits at index 0. For example, in [header, a, b,
        /// footer] deleting b gives queryModelIndex 1 and filteredItemsIndex 2. OnItemDeleted
        /// reports the FilteredItems position.
        /// </summary>
        private void DeleteSearchQuery(DeviceConfigSearchItemViewModel deviceConfigSearchItemViewModel)
        {
            try
            {
                var queryModelIndex = searchQueryViewModels.IndexOf(deviceConfigSearchItemViewModel);
                var filteredItemsIndex = FilteredItems.IndexOf(deviceConfigSearchItemViewModel);
                // Relies on the models and view models sharing one index.
                searchQueryModels.RemoveAt(queryModelIndex);
                searchQueryViewModels.RemoveAt(queryModelIndex);
                FilteredItems.RemoveAt(filteredItemsIndex);

                if (app.Platform == PlatformType.IOS)
                {
                    // Once no history item remains, the header and footer left behind are cleared
                    // as well.
                    if (FilteredItems.Where(item => { return item is DeviceConfigSearchItemViewModel; }).Count() == 0)
                    {
                        FilteredItems.Clear();
                    }
                }
                Directory.CreateDirectory(searchFolderPath);
                var jsonData = JsonConvert.SerializeObject(searchQueryModels);
                File.WriteAllText(searchFilePath, jsonData);
                OnRecentSearchHeaderViewUpdated?.Invoke(this, searchQueryViewModels.Count > 0);
                OnItemDeleted?.Invoke(this, filteredItemsIndex);
            }
            catch (Exception exception)
            {
                logger.LogError(exception);
            }
        }

        /// <summary>
        /// Empties the history in memory and on disk, then asks the view to reload.
        /// </summary>
        public void ClearSearchHistory()
        {
            try
            {
                searchQueryModels.Clear();
                searchQueryViewModels.Clear();
                FilteredItems.Clear();
                // File.Delete throws DirectoryNotFoundException when the folder is missing, so the
                // folder is created first; a missing file itself is not an error.
                Directory.CreateDirectory(searchFolderPath);
                File.Delete(searchFilePath);
                OnRecentSearchHeaderViewUpdated?.Invoke(this, searchQueryViewModels.Count > 0);
                OnItemsUpdated.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                logger.LogError(exception);
            }
        }

        public string GetSearchPlaceHolderText(string? query)
        {

            // The no-results text appears only for a non-empty query with an empty list; a null
            // list falls through to the default text.
            if (FilteredItems?.Count <= 0 && query?.Length > 0)
            {
                return localizer["DEVICE_CONFIG_SEARCH_NO_RESULTS_PLACEHOLDER"];
            }
            else
            {
                return localizer["DEVICE_CONFIG_SEARCH_DEFAULT_PLACEHOLDER"];
            }
        }

        /// <summary>
        /// Cases are tested in order, so the ParameterBaseControl case only receives items not
        /// matched above it; any other type throws ArgumentException.
        /// </summary>
        private object CreateItemViewModel(ConfigurationItem configurationItem)
        {
            switch (configurationItem)
            {
                case BoolControl bc:
                    return new BoolValueParamViewModel(configurationHandler, localizer, bc);
                case BitMaskControl bmc:
                    return new BitMaskValueParamViewModel(configurationHandler, localizer, bmc, messengerHub, userDialogs);
                case OptionsControl oc:
                    return new SelectValueParamViewModel(configurationHandler, localizer, oc, userDialogs);
                case SoundFileIndexControl sfi:
                    return new SoundValueParamViewModel(configurationHandler, localizer, sfi, deviceSoundIndexService, messengerHub);
                case ColorPickerControl bc:
                    return new DeviceConfiguration.ConfigListElements.ColorPickerParamViewModel(configurationHandler, localizer, bc, messengerHub);
                case ParameterBaseControl param:
                    return new StringValueParamViewModel(configurationHandler, localizer, param, userDialogs);
                default:
                    throw new ArgumentException();
            }
        }

        public void ResumeFetchingCurrentConfigGrp()
        {
            // The stop is started but not awaited, so EnterGroupAsync is called while the stop may
            // still be running.
            _ = configurationHandler.StopBackgroundParameterReadFromDevice();
            configurationHandler.EnterGroupAsync(null, false);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Unhooks the rows so that they no longer call back into this view model after
            // disposal.
            configViewModelItems?.ForEach(item => (item as ConfigItemViewModelBase).PropertyChanged -= ConfigurationItem_PropertyChanged);
        }

        /// <summary>
        /// Position is the row's index in FilteredItems at the moment of the change.
        /// </summary>
        public class ItemUpdatedEventArgs : EventArgs
        {
            public ItemUpdatedEventArgs(int position)
            {
                Position = position;
            }
            public int Position { get; set; }
        }
    }
}
