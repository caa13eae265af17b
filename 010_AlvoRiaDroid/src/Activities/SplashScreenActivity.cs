using Android.App;
using Android.Content.PM;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// The launcher. Its view model hands over to the sanity check at once; NoHistory drops this
    /// screen as soon as the next one shows.
    /// </summary>
    [Activity(
        MainLauncher = true,
        NoHistory = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize
    )]
    public class SplashScreenActivity : AppCompatViewModelActivity<SplashViewModel>
    {
    }
}
