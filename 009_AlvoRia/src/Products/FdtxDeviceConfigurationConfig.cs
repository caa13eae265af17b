/*
 * Device-configuration settings for FDT4, FDT5 and FDT7, using the FDT5 extended parameter read
 * and write commands, the injected CanOpenStyle and no unit replacement.
 */
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(DeviceConfigurationConfig), typeof(FDT4))]
	[ContextResolution(typeof(DeviceConfigurationConfig), typeof(FDT5))]
	[ContextResolution(typeof(DeviceConfigurationConfig), typeof(FDT7))]
	public class FdtxDeviceConfigurationConfig : DeviceConfigurationConfig
	{
		public FdtxDeviceConfigurationConfig(IProduct device, CanOpenStyle configStyle)
		{
			var name = device.DeviceInfo.ProductInfo.ProductType.Name;
			// The resource name is upper-cased while the storage folder keeps the original case;
			// e.g. "Fdt5" gives "FDT5.xml" and folder "Fdt5".
			Resource = name.ToUpper() + ".xml";
			LocalStorageDirectoryName = name;
			CanReplaceUnit = false;
			CreateReadParameterCommand = FDT5Commands.ReadExtendedParameter;
			CreateWriteParameterCommand = FDT5Commands.WriteExetendedParameter;
			ConfigStyle = configStyle;
		}
	}
}
