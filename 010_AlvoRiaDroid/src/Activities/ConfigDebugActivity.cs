/*
 * Displays the view model's Text in a single text view, read once in OnCreate, under a toolbar
 * titled with the view model's Title. No property-change handling is overridden, so later changes
 * to Text do not reach the screen.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AlvoRia.ViewModels.DebugConfig;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// The unit's configuration debug information as text.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class ConfigDebugActivity : AppCompatViewModelActivity<ConfigDebugViewModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_config_debug);

            FindViewById<TextView>(Resource.Id.configDebugText).Text = ViewModel.Text;
            InitializeToolbar(this, ViewModel.Title, true, true);
        }
    }
}
