/*
 * Configuration settings registered as the DeviceConfigurationConfig for GL6. The constructor
 * names the XML parameter resource and the local storage folder, allows unit replacement, and
 * wires GL6 read and write parameter command factories. It takes the display style from the
 * injected constructor argument.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceCommands.Products;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;
using Unity;

namespace AlvoRia.Models.Products.GL6
{
    [ContextResolution(typeof(DeviceConfigurationConfig), typeof(GL6))]
    public class GL6ConfigurationConfig : DeviceConfigurationConfig
    {
        public GL6ConfigurationConfig(ValviMexProStyle configStyle) : base()
        {
            Resource = "GL6.xml";
            LocalStorageDirectoryName = "GL6";
            CanReplaceUnit = true;
            CreateReadParameterCommand = GL6Commands.ReadParameter;
            CreateWriteParameterCommand = GL6Commands.WriteParameter;

            ConfigStyle = configStyle;
        }
    }
}
