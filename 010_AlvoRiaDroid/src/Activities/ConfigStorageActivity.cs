/*
 * Lists the view model's Items in a recycler view and keeps the adapter in step with them.
 * Collection adds and removes become range insert and remove notifications, and a PropertyChanged
 * from any item refreshes that item's row. The handlers for the collection, the resolve dialog and
 * the items are attached in OnResume and detached in OnPause, and all adapter updates run on the
 * UI thread. The toolbar menu starts a cloud download or a save. Back is handed to the view
 * model's ExitConfigurationMode instead of closing the activity.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.Droid.Fragments;
using AlvoRia.Droid.Helpers;
using AlvoRia.Droid.Services;
using AlvoRia.ViewModels;
using AlvoRia.ViewModels.DeviceConfiguration;
using static AlvoRia.Droid.Extensions.Activity.Toolbar.InitializeToolbarExtension;

namespace AlvoRia.Droid.Activities
{
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class ConfigStorageActivity : AppCompatViewModelActivity<ConfigStorageViewModel>
    {
        /// <summary>
        /// Injected; its menu items are added ahead of this screen's own items in
        /// OnCreateOptionsMenu.
        /// </summary>
        [AlvoRia.Services.App.Inject] public ICloudSyncMonitor cloudSyncMonitor;
        private ConfigStorageAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_config_storage);
            var recyclerView = FindViewById<DefaultRecyclerView>(Resource.Id.configStorageView);
            var defaultView = FindViewById<DefaultView>(Resource.Id.defaultView);
            // SetPadding takes pixels, so this adds 20 px of bottom space under the image in the
            // empty-list view.
            defaultView.DefaultImageView.SetPadding(0, 0, 0, +20);
            defaultView.DefaultTextView.Text = ViewModel.DeviceConfigStorageDefaultText;
            defaultView.DefaultImageView.SetImageResource(Resource.Drawable.ic_configuration);
            recyclerView.SetDefaultViewElements(defaultView);

            // The adapter is built on the same Items collection, so the indexes carried by
            // CollectionChanged events are also adapter positions.
            adapter = new ConfigStorageAdapter(ViewModel.Items);
            recyclerView.SetAdapter(adapter);

            var layoutManager = new LinearLayoutManager(this, LinearLayoutManager.Vertical, false);
            recyclerView.SetLayoutManager(layoutManager);
            InitializeToolbar(this, ((ViewModel) ViewModel).Title, true, true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.Items.CollectionChanged += Items_CollectionChanged;
            ViewModel.OnShowResolveDialog += ViewModel_OnShowResolveDialog;
            // Covers the items already in the list. New items are subscribed as they arrive, and
            // OnPause removes the same handler from every item, so each resume attaches it once
            // per item.
            SubscribeToItemChanges(ViewModel.Items);
        }


        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.Items.CollectionChanged -= Items_CollectionChanged;
            ViewModel.OnShowResolveDialog -= ViewModel_OnShowResolveDialog;
            UnsubscribeToItemChanges(ViewModel.Items);
        }

        /// <summary>
        /// No base call, so back does not finish the activity here. Leaving the screen is up to the
        /// awaited ExitConfigurationMode.
        /// </summary>
        public override async void OnBackPressed()
        {
            await ViewModel.ExitConfigurationMode();
        }

        private void ViewModel_OnShowResolveDialog(object sender, System.EventArgs e)
        {
            var fragment = new DeviceConfigResolveDialogFragment();
            fragment.Show(SupportFragmentManager, DeviceConfigResolveDialogFragment.TAG);
        }

        /// <summary>
        /// Only Add and Remove reach the adapter, and other actions match no case. For example, two
        /// items added at index 3 give NotifyItemRangeInserted(3, 2).
        /// </summary>
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RunOnUiThread(() =>
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        adapter.NotifyItemRangeInserted(e.NewStartingIndex, e.NewItems.Count);
                        // New items get the property handler so their rows can refresh. Removed
                        // items lose it, so they no longer call into this activity.
                        SubscribeToItemChanges(e.NewItems.Cast<object>());
                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        adapter.NotifyItemRangeRemoved(e.OldStartingIndex, e.OldItems.Count);
                        UnsubscribeToItemChanges(e.OldItems.Cast<object>());
                        break;
                }
            });
        }

        private void SubscribeToItemChanges(System.Collections.Generic.IEnumerable<object> items)
        {
            foreach (var item in items)
            {
                if (item is System.ComponentModel.INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged += Npc_PropertyChanged;
                }
            }
        }

        private void UnsubscribeToItemChanges(System.Collections.Generic.IEnumerable<object> items)
        {
            foreach (var item in items)
            {
                if (item is System.ComponentModel.INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged -= Npc_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// The row index is looked up when the UI-thread action runs, not when the event is raised.
        /// Senders that are not ConfigStorageItemViewModel are ignored.
        /// </summary>
        private void Npc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RunOnUiThread(() =>
            {
                if (sender is ConfigStorageItemViewModel item)
                {
                    adapter.NotifyItemChanged(ViewModel.Items.IndexOf(item));
                }
            });
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            cloudSyncMonitor.OnCreateOptionsMenu(menu);
            // The monitor's items go in first, then this screen's download and save items.
            MenuInflater.Inflate(Resource.Menu.menu_config_storage_options, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.downloadFromCloudBtn:
                    ViewModel.OnDownloadFromCloudButtonClicked();
                    return true;

                case Resource.Id.saveConfig:
                    ViewModel.SaveButtonClicked();
                    return true;
            }

            // Any item other than download and save is passed to the base handling.
            return base.OnOptionsItemSelected(item);
        }

        [CreateIntent]
        public static new Intent CreateIntent(Context context)
        {
            return new Intent(context, typeof(ConfigStorageActivity));
        }
    }
}
