using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.Adapters;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    /// <summary>
    /// The folders and sounds of the unit's sound index: a tap opens a folder or picks a sound, a
    /// long tap plays it. Back goes up a folder, and from the top closes the browser.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true
    )]
    public class IndexFileBrowserActivity : AppCompatViewModelActivity<IndexFileBrowserViewModel>
    {
        private DeviceSoundIndexBrowserAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_list);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            adapter = new DeviceSoundIndexBrowserAdapter(ViewModel.Items);
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            InitializeToolbar(this, ViewModel.Title, true, true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.ItemsChanged += ViewModel_ItemsChanged;
            ShowItems();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.ItemsChanged -= ViewModel_ItemsChanged;
        }

        public override void OnBackPressed()
        {
            if (!ViewModel.OnBackPressed())
            {
                base.OnBackPressed();
            }
        }

        private void ViewModel_ItemsChanged(object sender, EventArgs e)
        {
            RunOnUiThread(ShowItems);
        }

        private void ShowItems()
        {
            // Items is a new list for each folder opened.
            adapter.items = ViewModel.Items;
            adapter.NotifyDataSetChanged();
        }
    }
}
