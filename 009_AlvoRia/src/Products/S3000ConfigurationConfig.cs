/*
 * Configuration settings bound to S3000: the S3000.xml resource, an S3000 local storage directory,
 * CanReplaceUnit set to true, and read and write parameter commands from S3000Commands.
 */
using AlvoRia.Models.Products;
using AlvoRia.Products;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(DeviceConfigurationConfig), typeof(S3000))]
    public class S3000ConfigurationConfig : DeviceConfigurationConfig
    {
        public S3000ConfigurationConfig(IProduct device, ValviMexProStyle configStyle)
        {
            this.Resource = "S3000.xml";
            this.LocalStorageDirectoryName = "S3000";
            this.CanReplaceUnit = true;

            this.CreateReadParameterCommand = S3000Commands.ReadParameter;
            this.CreateWriteParameterCommand = S3000Commands.WriteParameter;

            // The style is stored as given, with ValviMexProStyle as its fixed type.
            this.ConfigStyle = configStyle;
        }
    }
}
