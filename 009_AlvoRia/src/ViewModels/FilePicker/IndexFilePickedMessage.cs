using ValviMex.IndexFilePicker.Models.Serializables;

namespace AlvoRia.ViewModels.FilePicker
{
    /// <summary>
    /// The sound file the user picked in the sound index file browser.
    /// </summary>
    public class IndexFilePickedMessage
    {
        public File File { get; }

        public IndexFilePickedMessage(File file)
        {
            File = file;
        }
    }
}
