/*
 * Sets the diagnostics keep-alive for MX3 devices to the MX3 test-function-mode login command with
 * the value 3000, keeping the other base defaults.
 */
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceDiagnostics;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(DeviceDiagnosticsConfig), typeof(MX3))]
    public class MX3DeviceDiagnosticsConfig : DeviceDiagnosticsConfig
    {
        public MX3DeviceDiagnosticsConfig() : base()
        {
            KeepAliveConfig = new KeepAliveConfig(MX3Commands.TestFunctionModeLogin, 3000);
        }
    }
}
