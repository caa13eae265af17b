namespace AlvoRia.ViewModels.Controls
{
    /// <summary>
    /// A header row of a list; it only carries its text.
    /// </summary>
    public class ListHeader
    {
        public string Text { get; set; }
    }
}
