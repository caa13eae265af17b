/*
 * Shows a diagnostics entry as an icon, a text and an on/off indicator image. Bind picks the
 * indicator drawable from the item's boolean Value, and SetOnIcon and SetOffIcon let a caller
 * force either drawable through a Context.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Java.Lang;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.Controls;
using AlvoRia.ViewModels.DeviceDiagnostics;

namespace AlvoRia.Droid.ViewHolders
{
    public class DiagnosticsBoolIndicatorViewHolder : RecyclerViewViewHolder<DiagnosticsBoolIndicatorViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.GenericIconBoolTextItemView;

        public TextView Text { get; private set; }
        public ImageView Image { get; private set; }
        public ImageView OffImage { get; private set; }

        public DiagnosticsBoolIndicatorViewHolder(ViewGroup parent) :
            base(parent.InflateView(LayoutResourceId))
        {
            Text = ItemView.FindViewById<TextView>(Resource.Id.Text);
            Image = ItemView.FindViewById<ImageView>(Resource.Id.Image);
            OffImage = ItemView.FindViewById<ImageView>(Resource.Id.OffImage);
        }

        /// <summary>
        /// Looks up the "ic_active" drawable by name in the given context's package and puts it on
        /// the indicator, the same drawable Bind chooses when Value is true. A later Bind replaces
        /// it.
        /// </summary>
        public void SetOnIcon(Context context)
        {
            int resId = context.Resources.GetIdentifier("ic_active", "drawable", context.PackageName);
            OffImage.SetImageResource(resId);
        }

        public void SetOffIcon(Context context)
        {
            int resId = context.Resources.GetIdentifier("ic_inactive", "drawable", context.PackageName);
            OffImage.SetImageResource(resId);
        }

        protected override void Bind()
        {
            Image.BindIcon(ViewModel.Image);
            Text.Text = ViewModel.Text;
            // Value true gives "ic_active" and false gives "ic_inactive". Because both names are
            // non-empty, the indicator is always visible after Bind.
            OffImage.BindIcon(ViewModel.Value ? "ic_active" : "ic_inactive");
        }
    }
}
