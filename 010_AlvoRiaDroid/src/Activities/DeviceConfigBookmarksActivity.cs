/*
 * Lists the bookmarked parameters using the configuration screen's row adapter, with an
 * empty-state view attached to the list. OnResume subscribes to the view model's events and then
 * reloads the bookmarks, and OnPause drops those subscriptions, so events reach only a visible
 * screen. A reload swaps in the whole new row list, a deletion removes one row, an update redraws
 * one row, and a resolve request opens a dialog.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.Droid.Fragments;
using AlvoRia.Droid.Helpers;
using AlvoRia.Droid.Services;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// The bookmarked parameters as configuration rows, read again each time the screen shows;
    /// removing a bookmark removes its row. Back leaves configuration mode.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class DeviceConfigBookmarksActivity : AppCompatViewModelActivity<DeviceConfigBookmarksViewModel>
    {
        [AlvoRia.Services.App.Inject] public ICloudSyncMonitor cloudSyncMonitor;

        private DeviceConfigAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_list);

            var recyclerView = FindViewById<DefaultRecyclerView>(Resource.Id.recyclerView);
            var defaultView = FindViewById<DefaultView>(Resource.Id.defaultView);
            // The default view gets its text before it is attached to the list view.
            defaultView.DefaultTextView.Text = ViewModel.DeviceConfigBookmarksDefaultText;
            recyclerView.SetDefaultViewElements(defaultView);

            // Starts with the current ViewModelItems; the items-updated handler swaps in the new
            // list after each refresh.
            adapter = new DeviceConfigAdapter(ViewModel.ViewModelItems);
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // Handlers are attached before RefreshBookmarks is awaited, so updates raised during
            // the refresh reach this screen.
            ViewModel.OnItemsUpdated += ViewModel_OnItemsUpdated;
            ViewModel.OnItemDeleted += ViewModel_OnItemDeleted;
            ViewModel.OnItemUpdated += ViewModel_OnItemUpdated;
            ViewModel.OnShowResolveDialog += ViewModel_OnShowResolveDialog;
            // OnResume returns to Android before the refresh finishes; the rows catch up through
            // OnItemsUpdated.
            await ViewModel.RefreshBookmarks();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.OnItemsUpdated -= ViewModel_OnItemsUpdated;
            ViewModel.OnItemDeleted -= ViewModel_OnItemDeleted;
            ViewModel.OnItemUpdated -= ViewModel_OnItemUpdated;
            ViewModel.OnShowResolveDialog -= ViewModel_OnShowResolveDialog;
        }

        /// <summary>
        /// No base call, so back does not finish the activity itself; the up button also arrives
        /// here through the base class.
        /// </summary>
        public override async void OnBackPressed()
        {
            await ViewModel.ExitConfigurationMode();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            return cloudSyncMonitor.OnCreateOptionsMenu(menu);
        }

        private void ViewModel_OnItemsUpdated(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // Each refresh makes a new list of rows.
                adapter.items = ViewModel.ViewModelItems;
                adapter.NotifyDataSetChanged();
            });
        }

        private void ViewModel_OnItemDeleted(object sender, int position)
        {
            // Removes only the row at position, so the adapter's list must already be one item
            // shorter when this runs.
            RunOnUiThread(() => adapter.NotifyItemRemoved(position));
        }

        private void ViewModel_OnItemUpdated(object sender, DeviceConfigViewModel.ItemUpdatedEventArgs e)
        {
            // Rebinds just the changed row instead of the whole list.
            RunOnUiThread(() => adapter.NotifyItemChanged(e.Position));
        }

        private void ViewModel_OnShowResolveDialog(object sender, EventArgs e)
        {
            RunOnUiThread(() => new DeviceConfigResolveDialogFragment().Show(SupportFragmentManager, DeviceConfigResolveDialogFragment.TAG));
        }
    }
}
