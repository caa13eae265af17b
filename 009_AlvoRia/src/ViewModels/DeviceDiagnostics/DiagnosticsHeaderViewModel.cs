/*
 * Holds the localized title of a header item for a diagnostics list.
 */
using ValviMex.Localization;
using AlvoRia.Services.DeviceDiagnostics.Items;
using AlvoRia.ViewModels.Controls;
using AlvoRia.ViewModels.DeviceDiagnostics.Items;

namespace AlvoRia.ViewModels.DeviceDiagnostics
{
    public class DiagnosticsHeaderViewModel : IDiagnosticsItemViewModel, ISimpleTextViewModel
    {
        public string Text { get; set; }

        public DiagnosticsHeaderViewModel()
        {
        }

        public DiagnosticsHeaderViewModel(HeaderItem headerItem, ILocalizer localizer)
        {
            // Resolved once here; later changes to the item's name or to the localizer do not
            // change Text.
            Text = localizer[headerItem.Name];
        }
    }
}
