/*
 * Builds the MX3 device configuration setup. Parameters are described by the MX3.xml resource,
 * stored locally under an MX3 directory, and read or written through MX3Commands. The style is
 * supplied by the caller, and the unit can be replaced.
 */
using AlvoRia.Models.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(DeviceConfigurationConfig), typeof(MX3))]
    public class Mx3ConfigurationConfig : DeviceConfigurationConfig
    {
        public Mx3ConfigurationConfig(IProduct device, ValviMexProStyle configStyle)
        {
            Resource = "MX3.xml";
            LocalStorageDirectoryName = "MX3";

            CanReplaceUnit = true;
            CreateReadParameterCommand = MX3Commands.ReadParameter;
            CreateWriteParameterCommand = MX3Commands.WriteParameter;
            ConfigStyle = configStyle;
        }
    }
}
