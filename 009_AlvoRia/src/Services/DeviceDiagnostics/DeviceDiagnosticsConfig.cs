/*
 * Holds the keep-alive settings that the diagnostics handler passes along when it asks for
 * keep-alive polling to start.
 */
using AlvoRia.Models.KeepAlivePoll;

namespace AlvoRia.Services.DeviceDiagnostics
{
    public class DeviceDiagnosticsConfig
    {
        public KeepAliveConfig KeepAliveConfig { get; set; }

        public DeviceDiagnosticsConfig()
        {
        }
    }
}
