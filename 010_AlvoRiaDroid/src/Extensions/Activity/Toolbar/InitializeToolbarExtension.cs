/*
 * Installs the layout's toolbar view as the activity's support action bar, then sets its title and
 * home/up flags. One overload also applies the same padding to the toolbar's content insets before
 * installing it.
 */
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;

namespace AlvoRia.Droid.Extensions.Activity.Toolbar
{
    public static class InitializeToolbarExtension
    {
        public static void InitializeToolbar(this AppCompatActivity activity, string title, bool setHomeButtonEnabled = true, bool setDisplayHomeAsUpEnabled = true)
        {
            var toolbar = activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            // This must come before the SupportActionBar calls, because that property wraps the
            // toolbar installed here.
            activity.SetSupportActionBar(toolbar);
            activity.SupportActionBar.Title = title;
            activity.SupportActionBar.SetHomeButtonEnabled(setHomeButtonEnabled);
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(setDisplayHomeAsUpEnabled);
        }

        /// <summary>
        /// Overload resolution picks this version when an int comes second, e.g.
        /// InitializeToolbar(16) versus InitializeToolbar("Title"). Here the title defaults to an
        /// empty string.
        /// </summary>
        public static void InitializeToolbar(this AppCompatActivity activity, int iconPadding, string title = "", bool setHomeButtonEnabled = true, bool setDisplayHomeAsUpEnabled = true)
        {
            var toolbar = activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            // Sets the same padding in pixels as the inset next to the navigation icon, as the
            // left/right insets and as the start/end insets, so the title sits the same distance
            // from each edge.
            toolbar.ContentInsetStartWithNavigation = iconPadding;
            toolbar.SetContentInsetsAbsolute(iconPadding, iconPadding);
            toolbar.SetContentInsetsRelative(iconPadding, iconPadding);

            activity.SetSupportActionBar(toolbar);
            activity.SupportActionBar.Title = title;
            activity.SupportActionBar.SetHomeButtonEnabled(setHomeButtonEnabled);
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(setDisplayHomeAsUpEnabled);
        }
    }
}
