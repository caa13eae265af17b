/*
 * Gives SL1 devices a diagnostics configuration whose keep-alive uses the MX3 test-function-mode
 * login command with 3000.
 */
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Services.DeviceDiagnostics;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(DeviceDiagnosticsConfig), typeof(SL1))]
	public class SL1DeviceDiagnosticsConfig : DeviceDiagnosticsConfig
	{
		public SL1DeviceDiagnosticsConfig()
		{
			KeepAliveConfig = new KeepAliveConfig(MX3Commands.TestFunctionModeLogin, 3000);
		}
	}
}
