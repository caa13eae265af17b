namespace AlvoRia.ViewModels.Controls
{
    /// <summary>
    /// A line of information text in a list, e.g. in a wizard step; Text is a localization key.
    /// </summary>
    public class ListInformation
    {
        public string Text { get; set; }
        public bool Important { get; set; }
    }
}
