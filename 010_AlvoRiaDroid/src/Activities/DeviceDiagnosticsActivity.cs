/*
 * Shows the unit's diagnostics list and keeps it current from view model events while the screen
 * is in the foreground. OnCreate builds the adapter once. OnResume subscribes to the four item
 * events and redraws, and OnPause unsubscribes, so changes that arrive while paused are picked up
 * by the redraw on the next resume. A single updated item redraws just its row, while added,
 * deleted or bulk-updated items rebind the whole list. Back is routed to the view model instead of
 * the default handling.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// The unit's diagnostics as a live list. Back leaves an opened subgroup first, then the
    /// screen.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class DeviceDiagnosticsActivity : AppCompatViewModelActivity<DeviceDiagnosticsViewModel>
    {
        private DeviceDiagnosticsAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_list);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            adapter = new DeviceDiagnosticsAdapter(ViewModel.Items);
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Handlers are attached here and removed in OnPause as a pair, so each resume adds
            // them once and none of them runs on a paused screen.
            ViewModel.ItemUpdated += ViewModel_ItemUpdated;
            ViewModel.ItemAdded += ViewModel_ItemsChanged;
            ViewModel.ItemDeleted += ViewModel_ItemsChanged;
            ViewModel.ItemsUpdated += ViewModel_ItemsUpdated;
            ShowItems();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.ItemUpdated -= ViewModel_ItemUpdated;
            ViewModel.ItemAdded -= ViewModel_ItemsChanged;
            ViewModel.ItemDeleted -= ViewModel_ItemsChanged;
            ViewModel.ItemsUpdated -= ViewModel_ItemsUpdated;
        }

        /// <summary>
        /// The default back handling is never called. When the check is false the press is ignored;
        /// otherwise leaving the screen is up to OnBackClicked.
        /// </summary>
        public override void OnBackPressed()
        {
            if (ViewModel.IsVoiceStationsNotShowing())
            {
                ViewModel.OnBackClicked();
            }
        }

        /// <summary>
        /// Only the reported row is rebound, so the position must match the item's index in the
        /// list the adapter currently holds.
        /// </summary>
        private void ViewModel_ItemUpdated(object sender, int position)
        {
            RunOnUiThread(() => adapter.NotifyItemChanged(position));
        }

        /// <summary>
        /// The position is not used here: any add or delete rebinds the full list.
        /// </summary>
        private void ViewModel_ItemsChanged(object sender, int position)
        {
            RunOnUiThread(ShowItems);
        }

        private void ViewModel_ItemsUpdated(object sender, EventArgs e)
        {
            RunOnUiThread(ShowItems);
        }

        /// <summary>
        /// The adapter's list is reassigned before the redraw, so it reads the view model's current
        /// list rather than the one given to its constructor.
        /// </summary>
        private void ShowItems()
        {
            // The view model replaces its list when all items are updated.
            adapter.items = ViewModel.Items;
            adapter.NotifyDataSetChanged();
        }
    }
}
