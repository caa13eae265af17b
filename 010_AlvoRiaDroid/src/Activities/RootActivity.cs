/*
 * Main screen with bottom navigation. Each menu id maps through MenuFragments to a fragment type
 * and a child view model. Selecting an item creates a new fragment of that type and replaces it
 * into the holder, and OnAttachFragment then sets its DataContext to the matching view model. The
 * selected id is saved in the instance state and restored in OnCreate, with scan as the first tab.
 * While resumed, the activity listens on the messenger hub for open-PDF messages and hands the URL
 * to an external viewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.BottomNavigation;
using ValviMex.Localization;
using AlvoRia.Droid.Extensions.Activity.Menu;
using AlvoRia.Droid.Fragments;
using AlvoRia.Droid.Services;
using AlvoRia.Models;
using AlvoRia.Services;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Activities
{
    [Activity(
        NoHistory = false,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ResizeableActivity = true,
        WindowSoftInputMode = SoftInput.AdjustPan
    )]
    public class RootActivity : AppCompatViewModelActivity<RootViewModel>, ICloudSyncIndicationHolder
    {
        private BottomNavigationView navigationView;

        [AlvoRia.Services.App.Inject] public ILocalizer localizer;
        [AlvoRia.Services.App.Inject] public ICloudSyncMonitor cloudSyncMonitor;
        [AlvoRia.Services.App.Inject] public ValviMex.MessengerHub.IMessengerHub messengerHub;
        private ValviMex.MessengerHub.SubscriptionToken openPdfMessageSubscriptionToken;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_root);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

            navigationView = FindViewById<BottomNavigationView>(Resource.Id.btm_navigation);
            navigationView.NavigationItemSelected += BottomNavigationView_NavigationItemSelected;

            navigationView.Menu.FindItem(Resource.Id.nav_scan);

            ContextMenuExtension.Prepare(navigationView.Menu, this.localizer);

            SetSupportActionBar(toolbar);
            // A fresh start shows the scan tab. A recreated activity shows the id stored in
            // OnSaveInstanceState.
            DisplayFragment(savedInstanceState == null ? Resource.Id.nav_scan : savedInstanceState.GetInt("SelectedItemId"));
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The subscription lives only between resume and pause. A new token is taken on each
            // resume and disposed in OnPause, so PDF messages are acted on only while this screen
            // is in the foreground.
            openPdfMessageSubscriptionToken = messengerHub.Subscribe<AlvoRia.Services.ValviMexWebsiteApiService.OpenPdfMessage>((sender, message) => OpenPdf(message.Name, message.Url));
        }

        protected override void OnPause()
        {
            base.OnPause();
            openPdfMessageSubscriptionToken.Dispose();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutInt("SelectedItemId", navigationView.SelectedItemId);
        }

        private void OpenPdf(string name, string url)
        {
            // The handler may run off the UI thread, so starting the viewer is posted to it.
            RunOnUiThread(() =>
            {
                var intent = new Intent(Intent.ActionView);
                // The PDF MIME type lets Android pick a PDF-capable app. NoHistory keeps that
                // viewer off the back stack once the user leaves it.
                intent.SetDataAndType(Android.Net.Uri.Parse(url), "application/pdf");
                intent.SetFlags(ActivityFlags.NoHistory);
                StartActivity(intent);
            });
        }

        private void BottomNavigationView_NavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e)
        {
            DisplayFragment(e.Item.ItemId);
        }

        public override void OnBackPressed()
        {
            var startMain = new Intent(Intent.ActionMain);
            startMain.AddCategory(Intent.CategoryHome);
            startMain.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            StartActivity(startMain);
        }

        /// <summary>
        /// An iterator, so each enumeration reads the child view model properties again. Ids and
        /// fragment types must each appear once for the Single lookups below.
        /// </summary>
        private IEnumerable<(int id, Type fragmentType, ViewModel vm)> MenuFragments
        {
            get
            {
                yield return (Resource.Id.nav_scan, typeof(Fragments.ScanFragment), ViewModel.ScanViewModel);
                yield return (Resource.Id.nav_about, typeof(Fragments.AboutFragment), ViewModel.AboutViewModel);
                yield return (Resource.Id.nav_account, typeof(Fragments.AccountFragment), ViewModel.AccountViewModel);
                yield return (Resource.Id.nav_select_demo_option, typeof(SelectDemoDeviceFragment), ViewModel.SelectDemoDeviceViewModel);
            }
        }

        private bool DisplayFragment(int menuId)
        {
            // Single throws if the menu id is not in the list, for example an id without an entry
            // here.
            var selected = MenuFragments.Single(fi => fi.id == menuId);
            // The fragment type needs a public parameterless constructor for Activator.
            var fragment = Activator.CreateInstance(selected.fragmentType) as AndroidX.Fragment.App.Fragment;
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.fragments_holder, fragment)
                .Commit();

            return true;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // The monitor's return value decides whether the options menu is shown.
            return cloudSyncMonitor.OnCreateOptionsMenu(menu);
        }

        public override void OnAttachFragment(AndroidX.Fragment.App.Fragment fragment)
        {
            base.OnAttachFragment(fragment);

            // Dialog fragments are skipped because they have no entry in MenuFragments. Any other
            // IDataContext fragment attached here must have a type listed there, or Single throws.
            if (fragment is IDataContext idc && !(fragment is AndroidX.Fragment.App.DialogFragment))
            {
                var selected = MenuFragments.Single(fi => fi.fragmentType == fragment.GetType());
                idc.DataContext = selected.vm;
            }
        }

        [CreateIntent]
        public static new Intent CreateIntent(Context context)
        {
            var intent = new Intent(context, typeof(RootActivity));
            // NewTask with ClearTask makes this the only activity in a fresh task.
            intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            return intent;
        }
    }
}
