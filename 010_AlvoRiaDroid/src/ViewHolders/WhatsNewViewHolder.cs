/*
 * Shows one "what's new" line; the bound item is the string itself.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;

namespace AlvoRia.Droid.ViewHolders
{
    public class WhatsNewViewHolder : RecyclerViewViewHolder<string>
    {
        public const int LayoutResourceId = Resource.Layout.WhatsNewView;
        private TextView whatsNewItem;

        public WhatsNewViewHolder(ViewGroup parent) : base(parent.InflateView(LayoutResourceId))
        {
            whatsNewItem = ItemView.FindViewById<TextView>(Resource.Id.WhatsNewItem);
        }

        protected override void Bind()
        {
            // The item is the whole text, so a null item gives an empty TextView.
            whatsNewItem.Text = ViewModel;
        }
    }
}
