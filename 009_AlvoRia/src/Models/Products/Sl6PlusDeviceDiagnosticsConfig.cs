/*
 * Supplies SL6Plus diagnostics settings: after the base constructor runs, its keep-alive setup is
 * replaced with one built from the test-function-mode login command and 3000.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Services.DeviceDiagnostics;
using Unity;

namespace AlvoRia.Models.Products
{
    [ContextResolution(typeof(DeviceDiagnosticsConfig), typeof(SL6Plus))]
    public class Sl6PlusDeviceDiagnosticsConfig : DeviceDiagnosticsConfig
    {
        public Sl6PlusDeviceDiagnosticsConfig() : base()
        {
            KeepAliveConfig = new KeepAliveConfig(SL6PlusCommands.TestFunctionModeLogin, 3000);
        }
    }
}
