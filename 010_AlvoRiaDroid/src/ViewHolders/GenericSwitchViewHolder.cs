/*
 * Shows a labelled switch row with an optional icon and keeps the switch in step with the item's
 * boolean Value in both directions. Bind pushes Value to the switch, and the CheckedChange handler
 * writes user toggles back.
 */
using Android.Views;
using Android.Widget;
using Google.Android.Material.SwitchMaterial;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.Controls;

namespace AlvoRia.Droid.ViewHolders
{
    public class GenericSwitchViewHolder : RecyclerViewViewHolder<ISwitchViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.GenericSwitchItemView;

        public TextView Text { get; private set; }
        public ImageView Image { get; private set; }
        public SwitchMaterial Switch { get; private set; }

        public GenericSwitchViewHolder(ViewGroup parent) :
            base(parent.InflateView(LayoutResourceId))
        {
            Text = ItemView.FindViewById<TextView>(Resource.Id.Text);
            Image = ItemView.FindViewById<ImageView>(Resource.Id.Image);
            Switch = ItemView.FindViewById<SwitchMaterial>(Resource.Id.SwitchMaterial);

            // Registered once here, so rebinding never stacks handlers. It writes to whichever
            // item is bound when the switch changes.
            Switch.CheckedChange += (sender, args) =>
            {
                ViewModel.Value = args.IsChecked;
            };
        }

        protected override void Bind()
        {
            // A null or empty icon name hides the image. The name is resolved to a drawable only
            // when the image stays visible.
            Image.Visibility = string.IsNullOrEmpty(ViewModel.Icon) ? ViewStates.Gone : ViewStates.Visible;
            if (Image.Visibility == ViewStates.Visible)
            {
                int resId = ItemView.Context.Resources.GetIdentifier(ViewModel.Icon, "drawable", ItemView.Context.PackageName);
                Image.SetImageResource(resId);
            }
            Text.Text = ViewModel.Text;
            // Assigning Checked when it differs raises CheckedChange, which writes the same value
            // back into ViewModel.Value. The guard leaves the switch alone when it already
            // matches.
            if (Switch.Checked != ViewModel.Value)
            {
                Switch.Checked = ViewModel.Value;
            }
        }
    }
}
