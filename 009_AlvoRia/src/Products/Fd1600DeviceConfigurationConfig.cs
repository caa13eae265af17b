using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products
{
	/// <summary>
	/// FD1600 parameters use the two-byte ValviMex layout of FD1600Commands. Its factory default is
	/// the system command sent by FD1600ConfigurationHandler, so no command is set here.
	/// </summary>
	[ContextResolution(typeof(DeviceConfigurationConfig), typeof(FD1600))]
	public class Fd1600DeviceConfigurationConfig : DeviceConfigurationConfig
	{
		public Fd1600DeviceConfigurationConfig(ValviMexProStyle configStyle)
		{
			Resource = "FD1600.xml";
			LocalStorageDirectoryName = "FD1600";
			CanReplaceUnit = false;
			CreateReadParameterCommand = FD1600Commands.ReadParameter;
			CreateWriteParameterCommand = FD1600Commands.WriteParameter;
			ConfigStyle = configStyle;
		}
	}
}
