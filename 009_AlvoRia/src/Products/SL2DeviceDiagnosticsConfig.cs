/*
 * Sets the diagnostics keep-alive for SL2 devices to the test-function-mode login command from
 * MX3Commands with the value 3000, keeping the other base defaults.
 */
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceDiagnostics;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(DeviceDiagnosticsConfig), typeof(SL2))]
    public class SL2DeviceDiagnosticsConfig : DeviceDiagnosticsConfig
    {
        public SL2DeviceDiagnosticsConfig() : base()
        {
            KeepAliveConfig = new KeepAliveConfig(MX3Commands.TestFunctionModeLogin, 3000);
        }
    }
}
