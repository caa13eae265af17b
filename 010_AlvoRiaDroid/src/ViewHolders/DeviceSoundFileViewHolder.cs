/*
 * Shows one sound file stored on a device, with its name, creation time and size, and chip buttons
 * to play, install, rename and delete it. The constructor wires each chip to the item, and Bind
 * sets the texts through the item's Localizer. The install chip appears only when the item's
 * IsInstall is true.
 */
using Android.Views;
using Android.Widget;
using Google.Android.Material.Chip;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.DeviceSoundFiles;

namespace AlvoRia.Droid.ViewHolders
{
    public class DeviceSoundFileViewHolder: RecyclerViewViewHolder<DeviceSoundFileItemViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.DeviceSoundFileItemView;
        private TextView name;
        private TextView fileCreationDateTime;
        private TextView fileSize;
        private Chip playButton;
        private Chip installButton;
        private Chip renameButton;
        private Chip deleteButton;

        public DeviceSoundFileViewHolder(ViewGroup parent) : base(parent.InflateView(LayoutResourceId))
        {
            name = ItemView.FindViewById<TextView>(Resource.Id.SoundFileNameTitle);
            fileCreationDateTime = ItemView.FindViewById<TextView>(Resource.Id.SoundFileCreationDateTime);
            fileSize = ItemView.FindViewById<TextView>(Resource.Id.SoundFileSizeTitle);

            playButton = ItemView.FindViewById<Chip>(Resource.Id.SoundFileListPlayButton);
            installButton = ItemView.FindViewById<Chip>(Resource.Id.SoundFileListInstallButton);
            renameButton = ItemView.FindViewById<Chip>(Resource.Id.SoundFileListRenameButton);
            deleteButton = ItemView.FindViewById<Chip>(Resource.Id.SoundFileListDeleteButton);
            playButton.Click += (sender, e) =>
            {
                ViewModel?.PlayButtonClicked();
            };
            installButton.Click += (sender, e) =>
            {
                // The install action receives only the file name, not the item.
                ViewModel?.OnItemInstall?.Invoke(ViewModel.Name);
            };
            renameButton.Click += (sender, e) =>
            {
                // AdapterPosition is read at click time, so rename and delete get the row's
                // position after any earlier inserts or removals, not the position it had when it
                // was bound.
                ViewModel?.RenameButtonClicked(AdapterPosition);
            };
            deleteButton.Click += (sender, e) =>
            {
                ViewModel?.DeleteButtonClicked(AdapterPosition);
            };
        }
        
        protected override void Bind()
        {
            name.Text = ViewModel.Name;
            fileCreationDateTime.Text = ViewModel.CreationTimestamp;
            fileSize.Text = ViewModel.FileSize;
            // Chip captions come from the item's Localizer by key, so they are set again on every
            // bind.
            playButton.Text = ViewModel.Localizer["SOUND_FILE_PLAY_BUTTON_TITLE"];
            renameButton.Text = ViewModel.Localizer["RENAME"];
            deleteButton.Text = ViewModel.Localizer["DELETE"];
            // Both branches set visibility and text, so a reused holder never keeps a visible
            // install chip from an earlier item.
            if (ViewModel.IsInstall)
            {
                installButton.Visibility = ViewStates.Visible;
                installButton.Text = ViewModel.Localizer["SOUND_FILE_INSTALL_BUTTON_TITLE"];
            }
            else
            {
                installButton.Visibility = ViewStates.Gone;
                installButton.Text = string.Empty;
            }
        }
    }
}
