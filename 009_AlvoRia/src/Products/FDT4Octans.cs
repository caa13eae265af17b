/*
 * Declares the FDT4Octans product and, nested in it, the device-configuration settings that
 * ContextResolution binds to it, using the FDT5 extended parameter read and write commands and the
 * injected CanOpenStyle.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products
{
	public class FDT4Octans : FDTx
	{
		public static readonly int ID = 68;

		[ContextResolution(typeof(DeviceConfigurationConfig), typeof(FDT4Octans))]
		public class FDT4OctansDeviceConfigurationConfig : DeviceConfigurationConfig
		{
			public FDT4OctansDeviceConfigurationConfig(IProduct device, CanOpenStyle configStyle)
			{
				var name = device.DeviceInfo.ProductInfo.ProductType.Name;
				// The product type name is used as given, whereas FdtxDeviceConfigurationConfig
				// upper-cases it; e.g. name "Abc" gives resource "Abc.xml" and folder "Abc".
				Resource = name + ".xml";
				LocalStorageDirectoryName = name;
				CanReplaceUnit = false;
				CreateReadParameterCommand = FDT5Commands.ReadExtendedParameter;
				CreateWriteParameterCommand = FDT5Commands.WriteExetendedParameter;
				ConfigStyle = configStyle;
			}
		}
	}
}
