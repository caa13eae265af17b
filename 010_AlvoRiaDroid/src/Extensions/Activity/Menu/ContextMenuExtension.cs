/*
 * Localizes the titles of a menu. Each top-level item's current title is used as the key into the
 * localizer, and the result becomes the new title.
 */
using Android.Graphics;
using Android.Views;
using ValviMex.Localization;

namespace AlvoRia.Droid.Extensions.Activity.Menu
{
    public static class ContextMenuExtension
    {
        public static void Prepare(this IMenu menu, ILocalizer localizer)
        {
            for (int i = 0; i < menu.Size(); i++)
            {
                IMenuItem menuItem = menu.GetItem(i);

                if (menuItem == null) continue;

                menuItem.Prepare(localizer);
            }
        }

        static void Prepare(this IMenuItem menuItem, ILocalizer localizer)
        {
            // The title is replaced in place, so calling Prepare twice looks up the already
            // localized text as its key.
            menuItem.SetTitle(localizer[menuItem.TitleFormatted.ToString()]);
        }
    }
}
