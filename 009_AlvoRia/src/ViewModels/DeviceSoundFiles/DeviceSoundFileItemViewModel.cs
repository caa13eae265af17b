using System;
using System.IO;
using ValviMex.Localization;

namespace AlvoRia.ViewModels.DeviceSoundFiles
{
    /// <summary>
    /// A stored sound file; the buttons of its row are handed to the sound files screen.
    /// </summary>
    public class DeviceSoundFileItemViewModel
    {
        public string FilePath { get; }
        public string Name { get; }
        public string CreationTimestamp { get; }
        public string FileSize { get; }
        public ILocalizer Localizer { get; }

        /// <summary>
        /// Whether the row offers to install the file into the device.
        /// </summary>
        public bool IsInstall { get; }

        /// <summary>
        /// Called with the file's name.
        /// </summary>
        public Action<string> OnItemInstall { get; set; }
        public Action<DeviceSoundFileItemViewModel> OnPlay { get; set; }
        public Action<int> OnRename { get; set; }
        public Action<int> OnDelete { get; set; }

        public DeviceSoundFileItemViewModel(FileInfo fileInfo, ILocalizer localizer, bool isInstall)
        {
            FilePath = fileInfo.FullName;
            Name = fileInfo.Name;
            CreationTimestamp = fileInfo.CreationTime.ToString("g");
            FileSize = $"{fileInfo.Length / 1024.0:0.0} KB";
            Localizer = localizer;
            IsInstall = isInstall;
        }

        public void PlayButtonClicked()
        {
            OnPlay?.Invoke(this);
        }

        public void RenameButtonClicked(int position)
        {
            OnRename?.Invoke(position);
        }

        public void DeleteButtonClicked(int position)
        {
            OnDelete?.Invoke(position);
        }
    }
}
