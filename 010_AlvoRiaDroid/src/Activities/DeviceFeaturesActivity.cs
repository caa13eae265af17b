/*
 * Shows a connected unit's information attributes and its feature tiles in two vertical lists,
 * with a disconnect button. Both lists share one redraw handler. It is subscribed in OnResume,
 * called once there to catch up, and removed in OnPause. The disconnect button and back both call
 * the same view model method, so back does not leave this screen by the default path.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// A connected unit: its facts, its features as tiles and the disconnect button. Back
    /// disconnects too.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class DeviceFeaturesActivity : AppCompatViewModelActivity<DeviceFeaturesViewModel>
    {
        private DeviceFeaturesAdapter featuresAdapter;
        /// <summary>
        /// Renders the unit's information attributes in the upper list.
        /// </summary>
        private AccountAdapter deviceInfoAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_device_features);

            var deviceInfoView = FindViewById<RecyclerView>(Resource.Id.deviceInfoView);
            deviceInfoAdapter = new AccountAdapter(ViewModel.DeviceInfosViewModel.DeviceInfoAttributes);
            deviceInfoView.SetAdapter(deviceInfoAdapter);
            deviceInfoView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            var featuresView = FindViewById<RecyclerView>(Resource.Id.deviceFeaturesView);
            featuresAdapter = new DeviceFeaturesAdapter(ViewModel.Features);
            featuresView.SetAdapter(featuresAdapter);
            featuresView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            var disconnectButton = FindViewById<Button>(Resource.Id.disconnectBtn);
            disconnectButton.Text = ViewModel.DisconnectButtonLabel;
            disconnectButton.Click += (s, a) => ViewModel.OnDisconnectedButtonClicked();

            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // A change to either list redraws both, since they share this handler.
            ViewModel.FeaturesItemsUpdated += ViewModel_ItemsUpdated;
            ViewModel.DeviceAttributesItemsUpdated += ViewModel_ItemsUpdated;
            // Updates published while paused were not heard: show the current info.
            ViewModel_ItemsUpdated(this, EventArgs.Empty);
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.FeaturesItemsUpdated -= ViewModel_ItemsUpdated;
            ViewModel.DeviceAttributesItemsUpdated -= ViewModel_ItemsUpdated;
        }

        /// <summary>
        /// The default back handling is not called; back disconnects just as the button does.
        /// </summary>
        public override void OnBackPressed()
        {
            ViewModel.OnDisconnectedButtonClicked();
        }

        private void ViewModel_ItemsUpdated(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // The attributes hold the values of when they were read, so they are read again.
                deviceInfoAdapter.items = ViewModel.DeviceInfosViewModel.DeviceInfoAttributes;
                // featuresAdapter is not handed a new list, so it shows only changes made to the
                // Features collection it was built with.
                featuresAdapter.NotifyDataSetChanged();
                deviceInfoAdapter.NotifyDataSetChanged();
            });
        }
    }
}
