/*
 * Inflates the demo layout and shows the view model's categorised products in a vertical list. The
 * product rows handle their own taps, and the fragment only sets the action bar title when it
 * resumes.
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
    /// The demo tab: the products by category; tapping one opens a demo unit of it.
    /// </summary>
    public class SelectDemoDeviceFragment : AndroidX.Fragment.App.Fragment, IDataContext
    {
        public object DataContext { get; set; }

        private SelectDemoDeviceViewModel ViewModel => (SelectDemoDeviceViewModel)DataContext;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_select_demo_device, container, false);
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.demoRecyclerView);
            // The adapter gets the view model's item collection and reads it on each call, so
            // DataContext must hold a SelectDemoDeviceViewModel before this runs.
            recyclerView.SetAdapter(new SelectDemoDeviceAdapter(ViewModel.Items));
            recyclerView.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));
            return view;
        }

        public override void OnResume()
        {
            // The title is reapplied on each resume, because other tabs also write to the same
            // action bar.
            base.OnResume();
            ((AppCompatActivity)Activity).SupportActionBar.Title = ViewModel.Title;
        }
    }
}
