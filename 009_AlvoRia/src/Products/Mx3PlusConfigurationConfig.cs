/*
 * Configuration settings bound to MX3Plus: an XML resource name, a local storage directory name,
 * CanReplaceUnit set to true, read and write parameter commands from MX3PlusCommands, and the
 * style object given to the constructor.
 */
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products
{

    [ContextResolution(typeof(DeviceConfigurationConfig), typeof(MX3Plus))]
    public class Mx3PlusConfigurationConfig : DeviceConfigurationConfig
    {
        public Mx3PlusConfigurationConfig(IProduct device, ValviMexProStyle configStyle)
        {
            // Both names use MX3, not MX3Plus.
            this.Resource = "MX3.xml";
            this.LocalStorageDirectoryName = "MX3";
            this.CanReplaceUnit = true;
            this.CreateReadParameterCommand = MX3PlusCommands.ReadParameter;
            this.CreateWriteParameterCommand = MX3PlusCommands.WriteParameter;

            this.ConfigStyle = configStyle;

        }
    }
}
