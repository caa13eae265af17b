/*
 * Wizard form of the device configuration screen. It always uses the wizard layout, wires the
 * floating back and next buttons to the view model, and hides the progress overlay. Both the back
 * button and system back first try PopGroup and call ExitConfigurationMode only when PopGroup
 * returns false.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.FloatingActionButton;
using AlvoRia.Droid.Services;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class DeviceWizardActivity : DeviceConfigActivity<DeviceWizardViewModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // These lookups need the wizard layout to be in place already. The override of
            // SetContentView below swaps any requested layout for activity_wizard.
            FindViewById<FloatingActionButton>(Resource.Id.BtnBack).Click += BackBtn_Click;
            FindViewById<FloatingActionButton>(Resource.Id.BtnNext).Click += BtnNext_Click;
            FindViewById<FrameLayout>(Resource.Id.progressBar).Visibility = ViewStates.Gone;

        }

        private void BtnNext_Click(object sender, System.EventArgs e)
        {
            ViewModel.OnNextClicked();
        }

        private async void BackBtn_Click(object sender, System.EventArgs e)
        {
            // When PopGroup returns false there is no earlier group left, so the wizard leaves
            // configuration mode instead of stepping back.
            if (!ViewModel.PopGroup())
            {
                await ViewModel.ExitConfigurationMode();
            }
        }

        public override async void OnBackPressed()
        {
            if (!ViewModel.PopGroup())
            {
                await ViewModel.ExitConfigurationMode();
            }
        }

        public override void SetContentView(int layoutResID)
        {
            // The layoutResID argument is ignored.
            base.SetContentView(Resource.Layout.activity_wizard);
        }

        /// <summary>
        /// Neither the base method is called nor a menu resource inflated, so the menu holds only
        /// the cloud sync monitor's items.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            cloudSyncMonitor.OnCreateOptionsMenu(menu);

            return true;
        }
    }
}
