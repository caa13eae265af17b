namespace AlvoRia.ViewModels.Controls
{
    /// <summary>
    /// A list row with a header, optional details and an optional icon; a disabled row is
    /// ghosted and an important one marked.
    /// </summary>
    public class ImageButton
    {
        public string Header { get; set; }
        public string Details { get; set; }
        public ImageButtonIcon Icon { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Important { get; set; }
    }

    /// <summary>
    /// The icon of an ImageButton, named by its drawable's file name.
    /// </summary>
    public class ImageButtonIcon
    {
        public string FileName { get; set; }
    }
}
