/*
 * Sets the SL6Plus device-configuration settings. Parameters are described by the SL6.xml resource
 * and read and written through SL6PlusCommands. Local copies go under an SL6 directory, and the
 * caller supplies the style.
 */
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Models.Products
{
    [ContextResolution(typeof(DeviceConfigurationConfig), typeof (SL6Plus))]
    public class Sl6PlusConfigurationConfig : DeviceConfigurationConfig
    {
        public Sl6PlusConfigurationConfig(ValviMexProStyle configStyle)
        {
            Resource = "SL6.xml";
            LocalStorageDirectoryName = "SL6";
            CanReplaceUnit = true;
            CreateReadParameterCommand = SL6PlusCommands.ReadParameter;
            CreateWriteParameterCommand = SL6PlusCommands.WriteParameter;
            ConfigStyle = configStyle;
        }
    }
}
