/*
 * Shows network access and cloud sync state as icons in the options menu of the current activity.
 * Initialize subscribes to connectivity and upload-status messages and registers this object for
 * activity lifecycle callbacks. Each message updates NetworkAccess or Synchronized and asks the
 * tracked activity to rebuild its menu. OnActivityResumed records the last resumed
 * AppCompatActivity, which OnCreateOptionsMenu and the click handler use, so both need an activity
 * to have resumed after Initialize. Tapping the indicator opens the sync help dialog.
 */
using Plugin.CurrentActivity;
using ValviMex.MessengerHub;
using System;
using ValviMex.Localization;
using Android.App;
using AlvoRia.Services.DeviceConfiguration;
using AndroidX.ConstraintLayout.Widget;
using AlvoRia.Droid.Fragments;
using ValviMex.CloudConnectivity.Abstract;
using Android.Widget;
using Android.Content;
using Android.Provider;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Core.Content;
using Microsoft.Extensions.Logging;
using ValviMex.Logging.AppCenter;
using ValviMex.Logging.NativeDebug;
using AlvoRia.Services.App;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;

namespace AlvoRia.Droid.Services
{
    [DependencyRegistration(typeof(ICloudSyncMonitor), DependencyRegistrationMethod.Singleton)]
    public class CloudSyncMonitor :
        Java.Lang.Object,
        Application.IActivityLifecycleCallbacks,
        ICloudSyncMonitor
    {
        IMessengerHub                       messengerHub;
        ILocalizer                          localizer;
        IApp                                app;
        SubscriptionToken                   uploadToCloudStatusMessageSubscriptionToken;
        SubscriptionToken                   cloudConnectivityChangedMessageSubscriptionToken;
        /// <summary>
        /// The last resumed AppCompatActivity; it stays unchanged on pause or destroy and when an
        /// activity that is not an AppCompatActivity resumes.
        /// </summary>
        AppCompatActivity                   activity;

        public NetworkAccess                NetworkAccess { get; private set; }
        public Synchronized                 Synchronized { get; private set; }

        public CloudSyncMonitor(IMessengerHub messengerHub,
            ILocalizer                                localizer,
            ICloudConnectivity                        cloudConnectivity,
            IApp                                      app)
        {
            this.localizer          = localizer;
            this.messengerHub       = messengerHub;
            this.app                = app;
            // Starts as Unknown, which shows the sync-failed icon until an upload status message
            // arrives.
            this.Synchronized       = Synchronized.Unknown;
            // Copied once here; later changes arrive only through CloudConnectivityChangedMessage.
            this.NetworkAccess      = cloudConnectivity.NetworkAccess;
        }

        #region ICloudSyncMonitor Members
        /// <summary>
        /// Each call adds new subscriptions and a new lifecycle registration and overwrites the
        /// stored tokens, so it is meant to run once.
        /// </summary>
        public void Initialize()
        {
            uploadToCloudStatusMessageSubscriptionToken = messengerHub.Subscribe<UploadToCloudStatusMessage>(OnUploadToCloudStatusMessageReceived);
            cloudConnectivityChangedMessageSubscriptionToken = messengerHub.Subscribe<CloudConnectivityChangedMessage>(OnCloudConnectivityChangedMessageReceived);
            (app as Application).RegisterActivityLifecycleCallbacks(this);
        }

        /// <summary>
        /// Inflates the indicator layout into the tracked activity's menu and sets both icons from
        /// the current state; returning true lets Android show the menu.
        /// </summary>
        public bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            activity.MenuInflater.Inflate(Resource.Menu.cloud_sync_menu, menu);
            var rootView                                = (ConstraintLayout)menu.FindItem(Resource.Id.menu_indications).ActionView;

            // The menu is inflated again on each call, so each new action view gets a single click
            // handler of its own.
            rootView.Click                              += RootView_Click;

            var networkAccessIndication                 = rootView.FindViewById<ImageView>(Resource.Id.indication_network_access);
            var syncIndication                          = rootView.FindViewById<ImageView>(Resource.Id.indication_cloud_sync);

            var networkAccessResourceId                 = NetworkAccess == NetworkAccess.Internet ? Resource.Drawable.ic_network_access_24_dp : Resource.Drawable.ic_no_network_access_24_dp;
            networkAccessIndication.SetImageResource(networkAccessResourceId);

            // Done, NotNecessary and Unknown each get their own icon; any other value shows the
            // sync-possible icon.
            var synchronizedResourceId                  = Synchronized switch
            {
                Synchronized.Done           => Resource.Drawable.ic_sync_done_24_dp,
                Synchronized.NotNecessary   => Resource.Drawable.ic_sync_not_necessary_24_dp,
                Synchronized.Unknown        => Resource.Drawable.ic_sync_failed_24_dp,
                _                           => Resource.Drawable.ic_sync_possible_24_dp
            };

            syncIndication.SetImageResource(synchronizedResourceId);

            return true;
        }
        #endregion

        void RootView_Click(object sender, EventArgs e)
        {
            var fragment = new SyncHelpDialogFragment();
            fragment.Show(activity.SupportFragmentManager, "Help");
        }

        /// <summary>
        /// Only activities that implement ICloudSyncIndicationHolder are asked to rebuild their
        /// menu. The rebuild makes Android call that activity's OnCreateOptionsMenu, and it runs on
        /// the activity's UI thread whatever thread delivered the message.
        /// </summary>
        void TryInvalidateOptionsMenu()
        {
            if (activity is ICloudSyncIndicationHolder)
            {
                activity.RunOnUiThread(() =>
                {
                    activity.InvalidateOptionsMenu();
                });
            }
        }

        #region Message Receivers
        void OnCloudConnectivityChangedMessageReceived(object sender, CloudConnectivityChangedMessage message)
        {
            NetworkAccess = message.NetworkAccess;
            TryInvalidateOptionsMenu();
        }

        void OnUploadToCloudStatusMessageReceived(object sender, UploadToCloudStatusMessage message)
        {
            Synchronized = message.Synchronized;
            TryInvalidateOptionsMenu();
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Ends both message subscriptions so that no further state changes are received.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                uploadToCloudStatusMessageSubscriptionToken?.Dispose();
                cloudConnectivityChangedMessageSubscriptionToken?.Dispose();
            }
        }
        #endregion

        public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        /// <summary>
        /// Tracking the resumed activity lets its menu refresh when the user returns to a screen,
        /// picking up state that changed while it was in the background.
        /// </summary>
        public void OnActivityResumed(Activity activity)
        {
            if (activity is AppCompatActivity appCompatActivity)
            {
                this.activity = appCompatActivity;
                TryInvalidateOptionsMenu();
            }
        }

        public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }
}
