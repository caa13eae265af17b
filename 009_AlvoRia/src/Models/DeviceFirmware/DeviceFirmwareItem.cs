using Newtonsoft.Json;

namespace AlvoRia.Models.DeviceFirmware
{
    /// <summary>
    /// This is a the model for holding an item in an ATCS firmware json
    /// </summary>
    public class DeviceFirmwareItem
    {
        public DeviceFirmwareItem()
        {
        }

    /// <summary>
        /// This is the friendly name for the file
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            set;
            get;
        }

        /// <summary>
        /// The expiration is kept as a raw string and is not parsed here.
        /// </summary>
        [JsonProperty(PropertyName = "downloadUrl")]
        public string DownloadUrl
        {
            set;
            get;
        }

        [JsonProperty(PropertyName = "downloadUrlExpiration")]
        public string DownloadUrlExpiration
        {
            set;
            get;
        }

    }
}
