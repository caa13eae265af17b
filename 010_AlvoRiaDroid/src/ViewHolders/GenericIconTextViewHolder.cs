/*
 * Shows a row with an icon and a text for any item with a text and an icon name. Bind hides the
 * icon when the name is null or empty.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.Controls;

namespace AlvoRia.Droid.ViewHolders
{
    public class GenericIconTextViewHolder : RecyclerViewViewHolder<IIconTextViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.GenericIconTextItemView;

        public TextView Text { get; private set; }
        public ImageView Image { get; private set; }

        public GenericIconTextViewHolder(ViewGroup parent) :
            base(parent.InflateView(LayoutResourceId))
        {
            Text = ItemView.FindViewById<TextView>(Resource.Id.Text);
            Image = ItemView.FindViewById<ImageView>(Resource.Id.Image);
        }

        protected override void Bind()
        {
            Text.Text = ViewModel.Text;

            // The icon is a drawable name resolved at bind time, not a resource id.
            Image.BindIcon(ViewModel.Icon);
        }
    }
}
