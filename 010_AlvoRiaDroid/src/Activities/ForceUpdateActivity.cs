/*
 * Shows the update message and a button that calls the view model's Update. Only the texts and the
 * click are wired here; back is not overridden in this class, so it keeps the base class handling.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// Asks for the app to be updated; the button opens the store page.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class ForceUpdateActivity : AppCompatViewModelActivity<ForceUpdateViewModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_force_update);
            FindViewById<TextView>(Resource.Id.forceUpdateMessage).Text = ViewModel.Message;
            var updateButton = FindViewById<Button>(Resource.Id.forceUpdateBtn);
            updateButton.Text = ViewModel.UpdateText;
            updateButton.Click += (s, a) => ViewModel.Update();
            InitializeToolbar(this, ViewModel.Title, false, false);
        }
    }
}
