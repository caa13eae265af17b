using Android.Views;
using Android.Widget;
using ValviMex.IndexFilePicker.ViewModels;
using AlvoRia.Droid.ViewHolders.Extensions;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// Sound file row of the sound index: the file's name; a tap picks it, a long tap hands it to
    /// the view model's long-click action.
    /// </summary>
    public class DeviceSoundIndexFileViewHolder : RecyclerViewViewHolder<FileViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.GenericIconTextItemView;
        private TextView name;
        private ImageView image;

        public DeviceSoundIndexFileViewHolder(ViewGroup parent) : base(parent.InflateView(LayoutResourceId))
        {
            name = ItemView.FindViewById<TextView>(Resource.Id.Text);
            image = ItemView.FindViewById<ImageView>(Resource.Id.Image);
            image.Visibility = ViewStates.Gone;
            ItemView.Click += (sender, args) => ViewModel?.OnClicked?.Invoke(ViewModel);
            ItemView.LongClick += (sender, args) => ViewModel?.OnLongClicked?.Invoke(ViewModel);
        }

        protected override void Bind()
        {
            name.Text = ViewModel.Name;
        }
    }
}
