/*
 * Declares the FDT5Octans product with nested device-configuration settings bound to it by
 * ContextResolution, reading and writing parameters through the FDT5 extended commands and
 * refusing unit replacement.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products
{
	public class FDT5Octans : FDTx
	{
		public static readonly int ID = 69;

		[ContextResolution(typeof(DeviceConfigurationConfig), typeof(FDT5Octans))]
		public class FDT5OctansDeviceConfigurationConfig : DeviceConfigurationConfig
		{
			public FDT5OctansDeviceConfigurationConfig(IProduct device, CanOpenStyle configStyle)
			{
				var name = device.DeviceInfo.ProductInfo.ProductType.Name;
				// No upper-casing here, unlike FdtxDeviceConfigurationConfig: the resource file
				// and storage folder share the exact type name, e.g. "Abc" gives "Abc.xml" and
				// "Abc".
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
