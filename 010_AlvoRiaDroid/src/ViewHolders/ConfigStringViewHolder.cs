/*
 * Binds a parameter's text fields and icons into one row and handles two kinds of tap: tapping the
 * row forwards to Clicked for enabled parameters, and tapping the bookmark icon toggles
 * IsBookmarked. Subclasses such as the colour row pass their own layout to the protected
 * constructor and extend Bind.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.DeviceConfiguration;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// Parameter row that shows its value as text: name, value, description, error, the sync and
    /// lock icons and a bookmark toggle. Tapping the row lets the user change an enabled
    /// parameter.
    /// </summary>
    public class ConfigStringViewHolder : RecyclerViewViewHolder<IStringDescribedParameter>
    {
        public const int LayoutResourceId = Resource.Layout.ConfigStringItemView;
        private TextView text;
        private TextView value;
        private TextView description;
        private TextView errorText;
        private ImageView syncIcon;
        private ImageView endIcon;
        private ImageView bookmarkIcon;

        /// <summary>
        /// The public constructor uses the string layout. The protected one lets a subclass use
        /// another layout, which must still contain all seven ids looked up below.
        /// </summary>
        public ConfigStringViewHolder(ViewGroup parent) : this(parent, LayoutResourceId)
        {
        }

        protected ConfigStringViewHolder(ViewGroup parent, int layoutResourceId) : base(parent.InflateView(layoutResourceId))
        {
            text = ItemView.FindViewById<TextView>(Resource.Id.Text);
            value = ItemView.FindViewById<TextView>(Resource.Id.Value);
            description = ItemView.FindViewById<TextView>(Resource.Id.description);
            errorText = ItemView.FindViewById<TextView>(Resource.Id.ErrorInfo);
            syncIcon = ItemView.FindViewById<ImageView>(Resource.Id.SyncIcon);
            endIcon = ItemView.FindViewById<ImageView>(Resource.Id.EndIcon);
            bookmarkIcon = ItemView.FindViewById<ImageView>(Resource.Id.BookmarkIcon);

            // Both handlers are attached once per holder and read ViewModel when tapped, so they
            // act on the item currently bound.
            ItemView.Click += (sender, args) =>
            {
                if (ViewModel?.Enabled == true)
                {
                    ViewModel.Clicked();
                }
            };
            // Toggling only flips IsBookmarked, with no rebind, so the icon is redrawn here with
            // the same name choice that Bind uses. For example, a bookmarked parameter becomes
            // unbookmarked and its icon changes to ic_check_box_outline_blank.
            bookmarkIcon.Click += (sender, args) =>
            {
                if (ViewModel != null)
                {
                    ViewModel.IsBookmarked = !ViewModel.IsBookmarked;
                    bookmarkIcon.BindIcon(ViewModel.IsBookmarked ? "ic_check_box" : "ic_check_box_outline_blank");
                }
            };
        }

        /// <summary>
        /// Every view is set on each bind, because a recycled holder may still show the previous
        /// parameter's texts, icons and enabled state.
        /// </summary>
        protected override void Bind()
        {
            text.Text = ViewModel.Text;
            value.Text = ViewModel.Value;
            description.BindTextGoneOnNull(ViewModel.Description);
            errorText.BindTextGoneOnNull(ViewModel.ErrorText);
            syncIcon.BindIcon(ViewModel.SyncIcon);
            endIcon.BindIcon(ViewModel.EndIcon);
            // This must match the choice in the bookmark click handler, or the icon would disagree
            // with IsBookmarked after a rebind.
            bookmarkIcon.BindIcon(ViewModel.IsBookmarked ? "ic_check_box" : "ic_check_box_outline_blank");
            ItemView.BindBackgroundEnabled(true, ViewModel.Enabled);
        }
    }
}
