/*
 * Diagnostics for MX2 keep the link alive with the test-function-mode login command and value
 * 3000, not the 4000 used in the alarm simulator settings.
 */
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Services.DeviceDiagnostics;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(DeviceDiagnosticsConfig), typeof(MX2))]
	public class MX2DeviceDiagnosticsConfig : DeviceDiagnosticsConfig
	{
		public MX2DeviceDiagnosticsConfig()
		{
			KeepAliveConfig = new KeepAliveConfig(MX2FamilyCommands.TestFunctionModeLogin, 3000);
		}
	}
}
