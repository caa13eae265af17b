using System;
using System.ComponentModel;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.Droid.Helpers;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Fragments
{
    /// <summary>
    /// The scan tab: the units found nearby, grouped by product, or a placeholder while there are
    /// none. The list is redrawn whenever the view model reports a change; pulling it, or coming back
    /// after a firmware update, scans anew.
    /// </summary>
    public class ScanFragment : AndroidX.Fragment.App.Fragment, IDataContext
    {
        private ScanAdapter adapter;
        private SwipeRefreshLayout swipeRefresh;

        public object DataContext { get; set; }

        private ScanViewModel ViewModel => (ScanViewModel)DataContext;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_scan, container, false);
            var recyclerView = view.FindViewById<DefaultRecyclerView>(Resource.Id.scanRecyclerView);
            var defaultView = view.FindViewById<DefaultView>(Resource.Id.scanDefaultView);
            defaultView.DefaultTextView.Text = ViewModel.ScanDefaultText;
            recyclerView.SetDefaultViewElements(defaultView);

            adapter = new ScanAdapter(ViewModel.DeviceInfoViewModels);
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));
            swipeRefresh = view.FindViewById<SwipeRefreshLayout>(Resource.Id.scanSwipeRefresh);
            swipeRefresh.Refresh += async (s, e) => await ViewModel.RefreshScan();
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ((AppCompatActivity)Activity).SupportActionBar.Title = ViewModel.Title;
            ViewModel.ItemsUpdated += ViewModel_ItemsUpdated;
            ViewModel.ItemUpdated += ViewModel_ItemsUpdated;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            adapter.NotifyDataSetChanged();
            if (ViewModel.InstalledNewFirmware())
            {
                _ = ViewModel.RefreshScan();
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel.ItemsUpdated -= ViewModel_ItemsUpdated;
            ViewModel.ItemUpdated -= ViewModel_ItemsUpdated;
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        /// <summary>
        /// The view model reports from its scanning and download threads; the list is redrawn on
        /// the UI thread.
        /// </summary>
        private void ViewModel_ItemsUpdated(object sender, EventArgs e)
        {
            Activity?.RunOnUiThread(() => adapter.NotifyDataSetChanged());
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ScanViewModel.IsRefreshIndicationVisible))
            {
                Activity?.RunOnUiThread(() => swipeRefresh.Refreshing = ViewModel.IsRefreshIndicationVisible);
            }
        }
    }
}
