/*
 * Sets the diagnostics keep-alive for MX3Plus devices to the MX3Plus test-function-mode login
 * command with the value 3000, keeping the other base defaults.
 */
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceDiagnostics;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(DeviceDiagnosticsConfig), typeof(MX3Plus))]
    public class MX3PlusDeviceDiagnosticsConfig : DeviceDiagnosticsConfig
    {
        public MX3PlusDeviceDiagnosticsConfig() : base()
        {
            KeepAliveConfig = new KeepAliveConfig(MX3PlusCommands.TestFunctionModeLogin, 3000);
        }
    }
}
