/*
 * Inflates the account layout, lists the view model's items as key and value rows, and wires the
 * sign-out button to the view model. The action bar title is set on every resume.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Fragments
{
    /// <summary>
    /// The account tab: the signed-in user and companies as key and value rows, and signing out.
    /// </summary>
    public class AccountFragment : AndroidX.Fragment.App.Fragment, IDataContext
    {
        public object DataContext { get; set; }

        private AccountViewModel ViewModel => (AccountViewModel)DataContext;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_account, container, false);
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.accountRecyclerView);
            // DataContext must hold an AccountViewModel before the view is created, since the
            // items are read through the ViewModel cast.
            recyclerView.SetAdapter(new AccountAdapter(ViewModel.Items));
            recyclerView.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));

            var logoutButton = view.FindViewById<Button>(Resource.Id.logoutBtn);
            logoutButton.Text = ViewModel.LogoutText;
            // ViewModel is read at tap time, so the handler calls Logout on whatever DataContext
            // holds then.
            logoutButton.Click += (s, a) => ViewModel.Logout();
            return view;
        }

        public override void OnResume()
        {
            // This runs on every resume, because the activity's action bar is shared with the
            // other tabs.
            base.OnResume();
            ((AppCompatActivity)Activity).SupportActionBar.Title = ViewModel.Title;
        }
    }
}
