/*
 * Shows the disconnect message with an OK button. OK and back both call OnOkClicked, and leaving
 * the screen is left to that call.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// Tells that the unit was disconnected; OK, like back, returns to the root screen.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class DisconnectedActivity : AppCompatViewModelActivity<DisconnectedViewModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_disconnected);
            FindViewById<TextView>(Resource.Id.disconnectedMessage).Text = ViewModel.Message;
            var okButton = FindViewById<Button>(Resource.Id.disconnectedOkBtn);
            okButton.Text = ViewModel.OkText;
            okButton.Click += (s, a) => ViewModel.OnOkClicked();
            InitializeToolbar(this, ViewModel.Title, false, false);
        }

        /// <summary>
        /// The default back handling is not called, so back cannot leave this screen without going
        /// through the view model.
        /// </summary>
        public override void OnBackPressed()
        {
            ViewModel.OnOkClicked();
        }
    }
}
