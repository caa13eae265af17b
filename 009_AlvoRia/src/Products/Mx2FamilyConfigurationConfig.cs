/*
 * Device-configuration settings for MX2 and SL1 but not SL2, using MX2 family parameter commands
 * and the injected ValviMexProStyle; unlike the FDT and IPS configs it allows unit replacement.
 */
using System;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(DeviceConfigurationConfig), typeof(MX2))]
	[ContextResolution(typeof(DeviceConfigurationConfig), typeof(SL1))]
	public class Mx2FamilyConfigurationConfig : DeviceConfigurationConfig
	{
		public Mx2FamilyConfigurationConfig(IProduct device, ValviMexProStyle configStyle)
		{
			var name = device.DeviceInfo.ProductInfo.ProductType.Name;
			// Upper-cased resource and original-case folder: e.g. "Sl1" gives "SL1.xml" in folder
			// "Sl1".
			Resource = name.ToUpper() + ".xml";
			LocalStorageDirectoryName = name;
			CanReplaceUnit = true;
			CreateReadParameterCommand = MX2FamilyCommands.ReadParameter;
			CreateWriteParameterCommand = MX2FamilyCommands.WriteParameter;
			ConfigStyle = configStyle;
		}
	}
}
