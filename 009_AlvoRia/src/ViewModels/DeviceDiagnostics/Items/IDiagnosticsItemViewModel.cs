namespace AlvoRia.ViewModels.DeviceDiagnostics.Items
{
    /// <summary>
    /// Marks the view model of one diagnostics row.
    /// </summary>
    public interface IDiagnosticsItemViewModel
    {
    }
}
