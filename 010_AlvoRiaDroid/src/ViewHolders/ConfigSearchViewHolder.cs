/*
 * Shows a saved device configuration search as a row with a title and a delete icon. Tapping the
 * icon deletes the query, and tapping anywhere else on the row reports a click to the item.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.DeviceConfiguration;

namespace AlvoRia.Droid.ViewHolders
{
    public class ConfigSearchViewHolder : RecyclerViewViewHolder<DeviceConfigSearchItemViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.DeviceConfigSearchItemView;
        private TextView searchTitle;
        private ImageView searchDeleteIcon;

        public ConfigSearchViewHolder(ViewGroup parent) : base(parent.InflateView(LayoutResourceId))
        {
            searchTitle = ItemView.FindViewById<TextView>(Resource.Id.SearchTitle);
            searchDeleteIcon = ItemView.FindViewById<ImageView>(Resource.Id.SearchDeleteIcon);
            // The icon sits inside ItemView and has its own click listener, so Android gives a tap
            // on the icon to the icon alone and ItemView's Clicked is not raised for it.
            searchDeleteIcon.Click += (sender, args) =>
            {
                ViewModel.DeleteSearchQuery();
            };
            ItemView.Click += (sender, args) =>
            {
                ViewModel.Clicked();
            };
        }

        protected override void Bind()
        {
            searchTitle.Text = ViewModel.QueryName;
        }
    }
}
