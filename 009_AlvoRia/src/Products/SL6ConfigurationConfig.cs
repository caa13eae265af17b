/*
 * Configuration settings bound to SL6: the SL6.xml resource, an SL6 local storage directory,
 * CanReplaceUnit set to true, read and write parameter commands from SL6Commands, and the style
 * object given to the constructor, stored as is.
 */
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(DeviceConfigurationConfig), typeof(SL6))]
    public class SL6ConfigurationConfig : DeviceConfigurationConfig
    {
        public SL6ConfigurationConfig(IProduct device, ValviMexProStyle configStyle)
        {
            this.Resource = "SL6.xml";
            this.LocalStorageDirectoryName = "SL6";
            this.CanReplaceUnit = true;

            this.CreateReadParameterCommand = SL6Commands.ReadParameter;
            this.CreateWriteParameterCommand = SL6Commands.WriteParameter;

            this.ConfigStyle = configStyle;
        }
    }
}
