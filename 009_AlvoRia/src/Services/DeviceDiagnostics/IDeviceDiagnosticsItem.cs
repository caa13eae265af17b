using AlvoRia.ComInterfaces;

namespace AlvoRia.Services.DeviceDiagnostics
{
    /// <summary>
    /// One row of a diagnostics page. The handler hands every status message to each item, and
    /// each item picks out the bits it shows.
    /// </summary>
    public interface IDeviceDiagnosticsItem
    {
        string Tag { get; set; }

        void OnValueUpdated(SlProtocolMessage message);

        void OnEnabledUpdated(bool enabled);
    }
}
