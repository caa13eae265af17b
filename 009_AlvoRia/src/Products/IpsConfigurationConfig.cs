/*
 * Device-configuration settings for IPS: a fixed IPS.xml resource and "ips" storage folder, IPS
 * parameter read, write and factory-default commands, no unit replacement and the injected
 * ValviMexProStyle.
 */
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(DeviceConfigurationConfig), typeof(IPS))]
	public class IpsConfigurationConfig : DeviceConfigurationConfig
	{
		public IpsConfigurationConfig(ValviMexProStyle configStyle)
		{
			Resource = "IPS.xml";
			LocalStorageDirectoryName = "ips";
			CanReplaceUnit = false;
			CreateReadParameterCommand = IpsCommands.ReadParameter;
			CreateWriteParameterCommand = IpsCommands.WriteParameter;
			CreateFactoryDefaultCommand = IpsCommands.FactoryDefault;
			ConfigStyle = configStyle;
		}
	}
}
