/*
 * Shows a device configuration as two lists backed by the view model: the rows of the current
 * group vertically and the path of opened groups horizontally. The generic class does the wiring
 * so that subclasses can use a derived view model, and the non-generic one adds the options menu.
 * Collection and item events are subscribed only between OnResume and OnPause, and each is handled
 * on the UI thread. OnResume also refreshes both adapters to catch changes made while the screen
 * was paused.
 */
using System;
using System.Collections.Specialized;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.Droid.Fragments;
using AlvoRia.Droid.Services;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// The device configuration: the groups and parameters of the current group as a list, and
    /// the path of opened groups as a bar of buttons above it. Back leaves the current group, and
    /// from the top group leaves configuration mode.
    /// </summary>
    public class DeviceConfigActivity<T> : AppCompatViewModelActivity<T> where T : DeviceConfigViewModel
    {
        /// <summary>
        /// Filled by the base OnCreate's injection; it adds the cloud sync items to the options
        /// menu.
        /// </summary>
        [AlvoRia.Services.App.Inject] public ICloudSyncMonitor cloudSyncMonitor;

        private DeviceConfigAdapter adapter;
        private NavigationBarAdapter navigationBarAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_device_config);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.deviceConfigView);
            // Both adapters hold the view model's own collections, so a NotifyDataSetChanged is
            // enough to show their changes.
            adapter = new DeviceConfigAdapter(ViewModel.Items);
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            var navigationBarView = FindViewById<RecyclerView>(Resource.Id.navigationBarView);
            navigationBarAdapter = new NavigationBarAdapter(ViewModel.NavigationStackButtons);
            navigationBarView.SetAdapter(navigationBarAdapter);
            navigationBarView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false));

            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.Items.CollectionChanged += Items_CollectionChanged;
            ViewModel.NavigationStackButtons.CollectionChanged += NavigationStackButtons_CollectionChanged;
            ViewModel.ItemUpdated += ViewModel_ItemUpdated;
            ViewModel.OnShowResolveDialog += ViewModel_OnShowResolveDialog;
            // A full refresh, because collection and item events raised while paused were not
            // received.
            adapter.NotifyDataSetChanged();
            navigationBarAdapter.NotifyDataSetChanged();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Unsubscribing here stops the view model from reaching this screen while another one
            // is on top.
            ViewModel.Items.CollectionChanged -= Items_CollectionChanged;
            ViewModel.NavigationStackButtons.CollectionChanged -= NavigationStackButtons_CollectionChanged;
            ViewModel.ItemUpdated -= ViewModel_ItemUpdated;
            ViewModel.OnShowResolveDialog -= ViewModel_OnShowResolveDialog;
        }

        /// <summary>
        /// async void: Android gets control back at once while ExitConfigurationMode runs. Base is
        /// not called, so back never finishes the activity directly; the up button arrives here
        /// through the base class.
        /// </summary>
        public override async void OnBackPressed()
        {
            if (!ViewModel.PopGroup())
            {
                await ViewModel.ExitConfigurationMode();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            // The sync monitor's return value becomes this method's result, so it decides whether
            // the menu is shown.
            return cloudSyncMonitor.OnCreateOptionsMenu(menu);
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Adapter work is posted to the UI thread, and a full refresh covers any kind of
            // collection change.
            RunOnUiThread(() => adapter.NotifyDataSetChanged());
        }

        private void NavigationStackButtons_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RunOnUiThread(() => navigationBarAdapter.NotifyDataSetChanged());
        }

        private void ViewModel_ItemUpdated(object sender, DeviceConfigViewModel.ItemUpdatedEventArgs e)
        {
            // Rebinds only the row at e.Position; e.g. Position 3 redraws the fourth row and
            // leaves the rest alone.
            RunOnUiThread(() => adapter.NotifyItemChanged(e.Position));
        }

        private void ViewModel_OnShowResolveDialog(object sender, EventArgs e)
        {
            // A new dialog fragment is created and shown under
            // DeviceConfigResolveDialogFragment.TAG each time the view model asks.
            RunOnUiThread(() => new DeviceConfigResolveDialogFragment().Show(SupportFragmentManager, DeviceConfigResolveDialogFragment.TAG));
        }
    }

    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class DeviceConfigActivity : DeviceConfigActivity<DeviceConfigViewModel>
    {
        /// <summary>
        /// The cloud sync items, then search, factory default, replace unit, password reset,
        /// support e-mail and debug information.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The base adds the cloud sync items first, and its result is ignored, so this menu is
            // always shown.
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.menu_device_config_options, menu);
            // Password reset appears only when the view model allows it, checked each time the
            // menu is created.
            menu.FindItem(Resource.Id.resetPassword).SetVisible(ViewModel.IsPasswordResetable);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Each handled item returns true. Anything else, including the up button, goes to the
            // base, which sends up to OnBackPressed.
            switch (item.ItemId)
            {
                case Resource.Id.searchConfig:
                    ViewModel.OnSearchClicked();
                    return true;

                case Resource.Id.factoryDefault:
                    ViewModel.OnExecuteReset();
                    return true;

                case Resource.Id.replaceUnit:
                    ViewModel.OnExecuteReplace();
                    return true;

                case Resource.Id.resetPassword:
                    ViewModel.OnExecuteResetPassword();
                    return true;

                case Resource.Id.composeSupportEmail:
                    ViewModel.ComposeConfigSupportEmail();
                    return true;

                case Resource.Id.configDebug:
                    ViewModel.OnConfigDebugClicked();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
