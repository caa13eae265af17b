using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// A web page opened in the browser; this screen shows its title and address.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class WebActivity : AppCompatViewModelActivity<WebViewModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_web);
            FindViewById<TextView>(Resource.Id.webUrl).Text = ViewModel.Url;
            InitializeToolbar(this, ViewModel.Title, true, true);
        }
    }
}
