using Newtonsoft.Json;

namespace AlvoRia.Models.DeviceFirmware
{
    /// <summary>
    /// One firmware image of a .slcf file, for one bootloader model.
    /// </summary>
    public class SlcfBinaryModel
    {
        /// <summary>
        /// The bootloader model this image is for
        /// </summary>
        [JsonProperty(PropertyName = "model")]
        public int Model
        {
            set;
            get;
        }

        /// <summary>
        /// The image as a hex string, two characters a byte
        /// </summary>
        [JsonProperty(PropertyName = "hexBinary")]
        public string HexBinary
        {
            set;
            get;
        }
    }
}
