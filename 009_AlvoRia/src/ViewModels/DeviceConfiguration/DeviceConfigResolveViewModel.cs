/*
 * Builds a list row for each configuration parameter whose last sync failed and keeps the view
 * informed. RefreshFailedItems releases the previous rows, builds new ones and subscribes to their
 * changes. Any change of a row raises OnItemUpdated with its index and the current failed count. A
 * rebuild or a reset to defaults raises OnItemsUpdated with that count. Rows stay listed after
 * their parameter succeeds; only the count and Description follow the new state until the next
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ValviMex.Localization;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;


namespace AlvoRia.ViewModels.DeviceConfiguration
{
    /// <summary>
    /// The parameters that could not be read or written, for the user to fix one by one or to set
    /// all back to their defaults.
    /// </summary>
    public class DeviceConfigResolveViewModel : ViewModel
    {
        public class ItemUpdatedEventArgs : EventArgs
        {
            /// <summary>
            /// The row's index in FailedViewModelItems, or -1 when the sender is not in it.
            /// </summary>
            public int Position { get; }
            public int FailedItemCount { get; }

            public ItemUpdatedEventArgs(int position, int failedItemCount)
            {
                Position = position;
                FailedItemCount = failedItemCount;
            }
        }

        private readonly ConfigurationHandler configurationHandler;
        private readonly ILocalizer localizer;
        private readonly IUserDialogs userDialogs;

        public event EventHandler<ItemUpdatedEventArgs> OnItemUpdated;
        public event EventHandler<int> OnItemsUpdated;

        public List<object> FailedViewModelItems { get; private set; } = new List<object>();
        public string BtnDefaultAllText => localizer["FACTORY_DEFAULT"];
        public string BtnCloseText => localizer["CLOSE"];
        /// <summary>
        /// Read on each request, so it follows FailedCount after writes.
        /// </summary>
        public string Description => string.Format(localizer["RESOLVE_FAILED_PARAMETERS"], FailedCount);

        /// <summary>
        /// Counts the rows whose item is still Failed, not all rows: with 3 rows and one written
        /// successfully it gives 2.
        /// </summary>
        private int FailedCount => FailedViewModelItems.Cast<IConfigItemViewModel>().Count(item => item.ConfigurationItem.Synchronized == Synchronized.Failed);

        public DeviceConfigResolveViewModel(ConfigurationHandler configurationHandler, ILocalizer localizer, IUserDialogs userDialogs)
        {
            this.configurationHandler = configurationHandler;
            this.localizer = localizer;
            this.userDialogs = userDialogs;
        }

        public Task RefreshFailedItems()
        {
            // The old rows are unsubscribed and disposed before the list is replaced, so they stop
            // passing on item changes.
            ClearItems();
            FailedViewModelItems = configurationHandler.Configuration.Parameters
                .Where(parameter => parameter.Synchronized == Synchronized.Failed)
                .Select(CreateItemViewModel)
                .ToList<object>();
            foreach (INotifyPropertyChanged item in FailedViewModelItems)
            {
                item.PropertyChanged += Item_PropertyChanged;
            }
            OnItemsUpdated?.Invoke(this, FailedCount);
            // Works synchronously; the returned task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets every failed parameter to its default and writes it to the device.
        /// </summary>
        public async void DefaultAllValues()
        {
            // Parameters are reset and written one after another, each write awaited before the
            // next and without a toast. If a write throws, the later parameters are skipped and
            // OnItemsUpdated is not raised.
            foreach (var parameter in FailedViewModelItems.Cast<IConfigItemViewModel>().Select(item => item.ConfigurationItem).OfType<ParameterBaseControl>().ToList())
            {
                parameter.SetDefaultValue();
                await configurationHandler.WriteParameter(parameter, showToast: false);
            }
            OnItemsUpdated?.Invoke(this, FailedCount);
        }

        private object CreateItemViewModel(ParameterBaseControl parameter)
        {
            // Bool and option parameters get their own rows; every other parameter falls back to a
            // text prompt row.
            switch (parameter)
            {
                case BoolControl box:
                    return new BoolValueParamViewModel(configurationHandler, localizer, box);
                case OptionsControl options:
                    return new SelectValueParamViewModel(configurationHandler, localizer, options, userDialogs);
                default:
                    return new StringValueParamViewModel(configurationHandler, localizer, parameter, userDialogs);
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnItemUpdated?.Invoke(this, new ItemUpdatedEventArgs(FailedViewModelItems.IndexOf(sender), FailedCount));
        }

        private void ClearItems()
        {
            // The cast holds because every row from CreateItemViewModel derives from
            // ConfigItemViewModelBase.
            foreach (ConfigItemViewModelBase item in FailedViewModelItems)
            {
                item.PropertyChanged -= Item_PropertyChanged;
                item.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the rows and their subscriptions when the view model is disposed.
            ClearItems();
        }
    }
}
