/*
 * Inflates the about layout, fills its vertical list from the view model's items, and sets the
 * activity's action bar title each time the tab resumes.
 */
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Fragments
{
    /// <summary>
    /// The about tab: the app's facts as key and value rows.
    /// </summary>
    public class AboutFragment : AndroidX.Fragment.App.Fragment, IDataContext
    {
        public object DataContext { get; set; }

        private AboutViewModel ViewModel => (AboutViewModel)DataContext;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_about, container, false);
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.aboutRecyclerView);
            // This reuses the account tab's key and value adapter. DataContext must already hold
            // an AboutViewModel here, or the cast in ViewModel fails or returns null.
            recyclerView.SetAdapter(new AccountAdapter(ViewModel.Items));
            recyclerView.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));
            return view;
        }

        public override void OnResume()
        {
            // Setting the title in OnResume rather than OnCreateView restores it whenever this tab
            // returns to the front of the activity.
            base.OnResume();
            ((AppCompatActivity)Activity).SupportActionBar.Title = ViewModel.Title;
        }
    }
}
