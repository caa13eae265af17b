/*
 * Shows a firmware file's name in the generic icon and text row and forwards taps to the view
 * model's Clicked.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.DeviceFirmware;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// Firmware file row: its name; a tap chooses it.
    /// </summary>
    public class DeviceFirmwareViewHolder : RecyclerViewViewHolder<DeviceFirmwareItemViewModel>
    {
        /// <summary>
        /// This reuses the generic icon and text layout, whose image the row does not use.
        /// </summary>
        public const int LayoutResourceId = Resource.Layout.GenericIconTextItemView;
        private TextView name;
        private ImageView image;

        public DeviceFirmwareViewHolder(ViewGroup parent) : base(parent.InflateView(LayoutResourceId))
        {
            name = ItemView.FindViewById<TextView>(Resource.Id.Text);
            image = ItemView.FindViewById<ImageView>(Resource.Id.Image);
            // The icon is hidden once here, and Bind never shows it again.
            image.Visibility = ViewStates.Gone;
            // The null-conditional ignores taps that arrive before the first bind.
            ItemView.Click += (sender, args) => ViewModel?.Clicked();
        }

        protected override void Bind()
        {
            name.Text = ViewModel.Name;
        }
    }
}
