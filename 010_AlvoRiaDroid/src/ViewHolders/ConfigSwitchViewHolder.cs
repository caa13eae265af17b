using Android.Views;
using Android.Widget;
using Google.Android.Material.SwitchMaterial;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.DeviceConfiguration;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// Yes/no parameter row: icon, name, sync icon, a switch whose state is written back to the
    /// view model (and so to the device) and a bookmark toggle. Read-only parameters have the
    /// switch disabled.
    /// </summary>
    public class ConfigSwitchViewHolder : RecyclerViewViewHolder<BoolValueParamViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.ConfigSwitchItemView;
        private TextView text;
        private ImageView image;
        private ImageView syncIcon;
        private SwitchMaterial switchMaterial;
        private ImageView bookmarkIcon;

        public ConfigSwitchViewHolder(ViewGroup parent) : base(parent.InflateView(LayoutResourceId))
        {
            text = ItemView.FindViewById<TextView>(Resource.Id.Text);
            image = ItemView.FindViewById<ImageView>(Resource.Id.Image);
            syncIcon = ItemView.FindViewById<ImageView>(Resource.Id.SyncIcon);
            switchMaterial = ItemView.FindViewById<SwitchMaterial>(Resource.Id.SwitchMaterial);
            bookmarkIcon = ItemView.FindViewById<ImageView>(Resource.Id.BookmarkIcon);

            switchMaterial.CheckedChange += (sender, args) =>
            {
                if (ViewModel != null && ViewModel.Value != args.IsChecked)
                {
                    ViewModel.Value = args.IsChecked;
                }
            };
            bookmarkIcon.Click += (sender, args) =>
            {
                if (ViewModel != null)
                {
                    ViewModel.IsBookmarked = !ViewModel.IsBookmarked;
                    bookmarkIcon.BindIcon(ViewModel.IsBookmarked ? "ic_check_box" : "ic_check_box_outline_blank");
                }
            };
        }

        protected override void Bind()
        {
            text.Text = ViewModel.Text;
            image.BindIcon(ViewModel.Icon);
            syncIcon.BindIcon(ViewModel.SyncIcon);
            bookmarkIcon.BindIcon(ViewModel.IsBookmarked ? "ic_check_box" : "ic_check_box_outline_blank");
            switchMaterial.Enabled = ViewModel.Enabled;
            // Setting Checked only when it differs avoids writing the same value back on every
            // rebind.
            if (switchMaterial.Checked != ViewModel.Value)
            {
                switchMaterial.Checked = ViewModel.Value;
            }
        }
    }
}
