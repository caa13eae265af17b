/*
 * Shows a modal information dialog built from the InfoDialog layout. It holds a message, an
 * optional icon and a single button that closes it, and is sized to most of the screen.
 */
using AndroidX.AppCompat.App;
using Android.Widget;
using System;
using Android.Content;
using ValviMex.Localization;
using Android.Views;

namespace AlvoRia.Droid.Extensions.Activity.Dialogs
{
    public static class DialogExtension
    {
        public static void ShowInfoAlertDialog(this AppCompatActivity activity, string text, string buttonText, int? imageSrcId = null)
        {
            var builder = new AlertDialog.Builder(activity);
            var customTitle = activity.LayoutInflater.Inflate(Resource.Layout.InfoDialog, null);
            var tvText = customTitle.FindViewById<TextView>(Resource.Id.tvText);
            var ivIcon = customTitle.FindViewById<ImageView>(Resource.Id.ivIcon);

            tvText.Text = text;
            if (imageSrcId.HasValue)
                ivIcon.SetImageResource(imageSrcId.Value);

            builder.SetView(customTitle);
            // Declared before the handler is created so that the lambda captures the variable,
            // which is only assigned after Create; the null-conditional covers a click before
            // assignment.
            AlertDialog dialog = null;
            builder.SetPositiveButton(buttonText, (s, e) => { dialog?.Dismiss(); });

            dialog = builder.Create();
            dialog.Show();
            // Takes 90% of the screen width and 80% of its height. For example, 1080 × 1920 px
            // gives a 972 × 1536 px window; Convert.ToInt32 rounds to the nearest integer.
            var width = Convert.ToInt32(activity.Resources.DisplayMetrics.WidthPixels * 0.9);
            var height = Convert.ToInt32(activity.Resources.DisplayMetrics.HeightPixels * 0.8);
            dialog.Window.SetLayout(width, height);
        }
    }
}
