/*
 * Binds a configuration group's text, description, icon and enabled background into one row. The
 * tap handler is attached once in the constructor and reads ViewModel at tap time, so it follows
 * whatever item the row is bound to.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.DeviceConfiguration.ConfigListElements;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// Configuration group row: icon, name and description; tapping an enabled group opens it.
    /// </summary>
    public class ConfigGroupViewHolder : RecyclerViewViewHolder<ItemGroupViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.ConfigGroupItemView;
        private TextView text;
        private TextView description;
        private ImageView image;

        public ConfigGroupViewHolder(ViewGroup parent) : base(parent.InflateView(LayoutResourceId))
        {
            text = ItemView.FindViewById<TextView>(Resource.Id.Text);
            description = ItemView.FindViewById<TextView>(Resource.Id.description);
            image = ItemView.FindViewById<ImageView>(Resource.Id.Image);

            ItemView.Click += (sender, args) =>
            {
                // The null check covers taps before the first bind. Disabled groups are still
                // drawn, but taps on them are ignored.
                if (ViewModel?.Enabled == true)
                {
                    ViewModel.Clicked();
                }
            };
        }

        protected override void Bind()
        {
            text.Text = ViewModel.Text;
            description.BindTextGoneOnNull(ViewModel.Description);
            image.BindIcon(ViewModel.Icon);
            // The background is refreshed on each bind, so a reused row shows the enabled state of
            // its current group.
            ItemView.BindBackgroundEnabled(true, ViewModel.Enabled);
        }
    }
}
