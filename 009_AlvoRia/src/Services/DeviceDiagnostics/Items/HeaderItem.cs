/*
 * Section header in a diagnostics list that carries only a display name and an empty tag, and
 * ignores value and enabled updates.
 */
using AlvoRia.ComInterfaces;


namespace AlvoRia.Services.DeviceDiagnostics.Items
{
    public class HeaderItem : IDeviceDiagnosticsItem
    {
        public string Tag { get; set; }
        public string Name;

        public HeaderItem(string name)
        {
            Tag = string.Empty;
            Name = name;
        }

        public void OnValueUpdated(SlProtocolMessage message)
        {
            return;
        }

        public void OnEnabledUpdated(bool enabled)
        {
            return;
        }
    }
}
