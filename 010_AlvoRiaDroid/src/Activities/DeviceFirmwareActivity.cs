/*
 * Lists the firmware files offered for the unit and redraws the list whenever the view model's
 * Items collection changes. The collection handler is attached in OnResume and removed in OnPause,
 * and the redraw in OnResume covers changes made while paused.
 */
using System.Collections.Specialized;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.ViewModels.DeviceFirmware;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// The firmware files the firmware server offers for the unit; a tap downloads one.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class DeviceFirmwareActivity : AppCompatViewModelActivity<DeviceFirmwareViewModel>
    {
        private DeviceFirmwareAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_list);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            adapter = new DeviceFirmwareAdapter(ViewModel.Items);
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.Items.CollectionChanged += Items_CollectionChanged;
            // Changes made while the screen was paused were not heard, so the list is redrawn once
            // here.
            adapter.NotifyDataSetChanged();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.Items.CollectionChanged -= Items_CollectionChanged;
        }

        /// <summary>
        /// Every change redraws the whole list, whatever its action. The adapter was built on this
        /// same Items collection, so no list needs reassigning.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RunOnUiThread(() => adapter.NotifyDataSetChanged());
        }
    }
}
