/*
 * Shows a section header row whose only content is the item's text, set again on every bind.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.Controls;

namespace AlvoRia.Droid.ViewHolders
{
    public class GenericHeaderViewHolder : RecyclerViewViewHolder<ISimpleTextViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.GenericHeaderItemView;

        public TextView Text { get; private set; }

        public GenericHeaderViewHolder(ViewGroup parent) :
            base(parent.InflateView(LayoutResourceId))
        {
            Text = ItemView.FindViewById<TextView>(Resource.Id.Text);
        }

        protected override void Bind()
        {
            Text.Text = ViewModel.Text;
        }
    }
}
