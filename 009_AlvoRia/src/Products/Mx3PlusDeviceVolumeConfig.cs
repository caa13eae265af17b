/*
 * Volume settings bound to MX3Plus: levels from 1 to 6, the MX3PlusCommands used to read and set
 * volume, and a text key; the using alias fixes MX3Plus to the class in AlvoRia.Products.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Services.DeviceConfiguration;
using AlvoRia.Services.DeviceVolume;
using MX3Plus = AlvoRia.Products.MX3Plus;

namespace AlvoRia.Products
{
    
[ContextResolution(typeof(DeviceVolumeConfig), typeof(MX3Plus))]
    public class Mx3PlusDeviceVolumeConfig : DeviceVolumeConfig
    {
        public Mx3PlusDeviceVolumeConfig()
        {
            this.MinVolume = 1;
            this.MaxVolume = 6;
            this.GetVolumeCommand = MX3PlusCommands.ReadDataVolume;
            this.SetVolumeCommand = MX3PlusCommands.SetVolumeLevel;
            this.TextKey = "SET_SPEAKER_VOLUME";
        }
    }
}
