using AlvoRia.ViewModels.Controls;

namespace AlvoRia.ViewModels.Scan
{
    /// <summary>
    /// The header row above the scanned units of one product.
    /// </summary>
    public class HeaderViewModel : ISimpleTextViewModel
    {
        public string Header { get; set; }

        public string Text => Header;
    }
}
