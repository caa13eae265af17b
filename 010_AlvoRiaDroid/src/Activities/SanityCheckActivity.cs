/*
 * Blocking screen for the Bluetooth and location prerequisites. For each one the view model
 * exposes a description and a button text. A null value hides that view, and any other value shows
 * it with that text. The Bluetooth button opens system Bluetooth settings. The location button
 * opens location settings or this app's details page, depending on the monitor's current state.
 * Back is ignored, and NoHistory means the activity is not kept once the user leaves it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Plugin.BLE;
using AlvoRia.Droid.Services;
using AlvoRia.Services;
using AlvoRia.Services.SystemFeatureMonitor;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    [Activity(
        NoHistory = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class SanityCheckActivity : AppCompatViewModelActivity<SanityCheckViewModel>
    {
        [AlvoRia.Services.App.Inject] public ISystemFeatureMonitorService monitor;

        private TextView bleErrorDescriptionTextView;
        private Button bleErrorBtn;
        private TextView locationErrorDescriptionTextView;
        private Button locationErrorBtn;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_sanity_check);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            // The layout's toolbar is hidden on this screen.
            toolbar.Visibility = Android.Views.ViewStates.Gone;

            bleErrorDescriptionTextView = FindViewById<TextView>(Resource.Id.area_check_ble__notification_text);
            bleErrorBtn = FindViewById<Button>(Resource.Id.area_check_ble__btn);
            bleErrorBtn.Click += BleErrorBtn_Click;

            locationErrorDescriptionTextView = FindViewById<TextView>(Resource.Id.area_check_location__notification_text);
            locationErrorBtn = FindViewById<Button>(Resource.Id.area_check_location__btn);
            locationErrorBtn.Click += LocationErrorBtn_Click;
        }

        private void LocationErrorBtn_Click(object sender, System.EventArgs e)
        {
            // The choice is made from the monitor's state at click time. States other than Off and
            // NotPermitted open nothing.
            switch (monitor.LocationWhenInUseState)
            {
                case SystemFeatureState.Off:
                    StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
                    break;


                case SystemFeatureState.NotPermitted:
                    // A previously denied permission can only be granted again from the app's details page.
                    var intent = new Intent();
                    intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
                    intent.AddCategory(Intent.CategoryDefault);
                    // The "package:" URI plus PackageName points the settings page at this app.
                    intent.SetData(Android.Net.Uri.Parse("package:" + PackageName));
                    // The settings page opens in its own task and is left out of history and the
                    // recents list.
                    intent.AddFlags(ActivityFlags.NewTask);
                    intent.AddFlags(ActivityFlags.NoHistory);
                    intent.AddFlags(ActivityFlags.ExcludeFromRecents);
                    StartActivity(intent);
                    break;
            }
        }

        private void BleErrorBtn_Click(object sender, System.EventArgs e)
        {
            StartActivity(new Intent(Android.Provider.Settings.ActionBluetoothSettings));
        }

        /// <summary>
        /// The empty body swallows back, so the user cannot dismiss this check that way.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        /// <summary>
        /// Each of the four properties follows one rule. For example, a null
        /// LocationErrorDescription sets that text view to Gone, and "abc" makes it Visible with
        /// that text. An empty string counts as non-null and shows an empty view. Other property
        /// names change nothing.
        /// </summary>
        protected override void OnViewModelPropertyInvalidatedInMainThread(string propertyName)
        {
            string txt = "";
            switch (propertyName)
            {
                case nameof(SanityCheckViewModel.BleErrorDescription):
                    txt = ViewModel.BleErrorDescription;
                    if (txt != null)
                    {
                        bleErrorDescriptionTextView.Visibility = Android.Views.ViewStates.Visible;
                        bleErrorDescriptionTextView.Text = txt;
                    }
                    else
                    {
                        bleErrorDescriptionTextView.Visibility = Android.Views.ViewStates.Gone;
                    }
                    break;

                case nameof(SanityCheckViewModel.BtnBleErrorText):
                    txt = ViewModel.BtnBleErrorText;
                    if (txt != null)
                    {
                        bleErrorBtn.Visibility = Android.Views.ViewStates.Visible;
                        bleErrorBtn.Text = txt;
                    }
                    else
                    {
                        bleErrorBtn.Visibility = Android.Views.ViewStates.Gone;
                    }
                    break;

                case nameof(SanityCheckViewModel.LocationErrorDescription):
                    txt = ViewModel.LocationErrorDescription;
                    if (txt != null)
                    {
                        locationErrorDescriptionTextView.Visibility = Android.Views.ViewStates.Visible;
                        locationErrorDescriptionTextView.Text = txt;
                    }
                    else
                    {
                        locationErrorDescriptionTextView.Visibility = Android.Views.ViewStates.Gone;
                    }
                    break;

                case nameof(SanityCheckViewModel.BtnLocationErrorText):
                    txt = ViewModel.BtnLocationErrorText;
                    if (txt != null)
                    {
                        locationErrorBtn.Visibility = Android.Views.ViewStates.Visible;
                        locationErrorBtn.Text = txt;
                    }
                    else
                    {
                        locationErrorBtn.Visibility = Android.Views.ViewStates.Gone;
                    }
                    break;

            }
        }
    }
}
