/*
 * Shows a stored backup's name and date in one row and forwards taps to the view model's OnClick.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.DeviceConfiguration;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// Stored backup row: its name and date; a tap offers to load, rename or delete it.
    /// </summary>
    public class ConfigStorageItemViewHolder : RecyclerViewViewHolder<ConfigStorageItemViewModel>
    {
        /// <summary>
        /// This reuses the generic key and value layout: Key holds the name and Value holds the
        /// date.
        /// </summary>
        public const int LayoutResourceId = Resource.Layout.GenericKeyValueItemView;
        private TextView name;
        private TextView date;

        public ConfigStorageItemViewHolder(ViewGroup parent) : base(parent.InflateView(LayoutResourceId))
        {
            name = ItemView.FindViewById<TextView>(Resource.Id.Key);
            date = ItemView.FindViewById<TextView>(Resource.Id.Value);
            // The item passes itself to OnClick. The null-conditional skips taps that arrive
            // before the first bind.
            ItemView.Click += (sender, args) => ViewModel?.OnClick(ViewModel);
        }

        protected override void Bind()
        {
            name.Text = ViewModel.Name;
            date.Text = ViewModel.Date;
        }
    }
}
