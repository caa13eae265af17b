/*
 * Shows a sound-index folder as a row: the constructor inflates the icon-and-text layout and wires
 * the tap once, and each BindViewModel call runs Bind to set the name and the arrow icon.
 */
using Android.Views;
using Android.Widget;
using ValviMex.IndexFilePicker.ViewModels;
using AlvoRia.Droid.ViewHolders.Extensions;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// Folder row of the sound index: an arrow and the folder's name; a tap opens the folder.
    /// </summary>
    public class DeviceSoundIndexFolderViewHolder : RecyclerViewViewHolder<FolderViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.GenericIconTextItemView;
        private TextView name;
        private ImageView image;

        public DeviceSoundIndexFolderViewHolder(ViewGroup parent) : base(parent.InflateView(LayoutResourceId))
        {
            name = ItemView.FindViewById<TextView>(Resource.Id.Text);
            image = ItemView.FindViewById<ImageView>(Resource.Id.Image);
            // ViewModel is read when the tap happens, so a recycled row opens the folder it now
            // shows; a tap before the first bind does nothing.
            ItemView.Click += (sender, args) => ViewModel?.OnClicked?.Invoke(ViewModel);
        }

        protected override void Bind()
        {
            name.Text = ViewModel.Name;
            image.BindIcon("ic_collapsed");
        }
    }
}
