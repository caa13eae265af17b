using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlvoRia.Models.DeviceFirmware
{
    /// <summary>
    /// This class implements a mapping of the SlcfModel to a an object that can be deserialized from json
    /// </summary>
    public class DeviceFirmwareSlcfFileModel
    {
        /// <summary>
        /// Keys missing from the JSON keep their defaults. For example, ProductId stays 0 and
        /// Models stays null.
        /// </summary>
        public DeviceFirmwareSlcfFileModel()
        {
        }

        /// <summary>
        /// This is the version of the json file used to check if we are able to parse it
        /// </summary>
        [JsonProperty(PropertyName = "file_version")]
        public string FileVersion
        {
            set;
            get;
        }

        /// <summary>
        /// This is the id of the product
        /// </summary>
        [JsonProperty(PropertyName = "product")]
        public int ProductId
        {
            set;
            get;
        }

        /// <summary>
        /// (4.53) is the version (major,minor) of the device firmware (for readability)
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public string Version
        {
            set;
            get;
        }

        /// <summary>
        /// This is the complete Device Firmware with variable/multiple .bin files
        /// </summary>
        [JsonProperty(PropertyName = "models")]
        public List<SlcfBinaryModel> Models
        {
            set;
            get;
        }
    }
}
