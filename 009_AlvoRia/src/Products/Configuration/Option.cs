using System;
using System.Xml.Serialization;
using AlvoRia.Services.DeviceConfiguration.Configuration;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// One selectable entry of an options list. Optional firmware and hardware bounds restrict
    /// which devices it is offered on.
    /// </summary>
    public class Option : IVersionDependentItem
    {
        private Version _minfw;
        private Version _maxfw;

        //gets or sets for the unique id of the parameter/item
        [XmlAttribute] public string Id { get; set; }
        
        //Gets or sets the integer value used as key of the option
        [XmlAttribute] public int Value { get; set; }

        //gets or sets the name
        [XmlAttribute] public string Name { get; set; }

        //gets or sets the minimum firmware
        [XmlAttribute("Minfw")]
        public string MinfwStr
        {
            get => _minfw?.ToString();
            // A string that Version.TryParse rejects leaves _minfw null.
            set => Version.TryParse(value, out this._minfw);
        }

        //gets the minimum version
        public Version Minfw => _minfw;

        //gets or sets the maximum firmware
        [XmlAttribute("Maxfw")]
        public string MaxfwStr
        {
            get => _maxfw?.ToString();
            // A string that Version.TryParse rejects leaves _maxfw null.
            set => Version.TryParse(value, out this._maxfw);
        }

        //gets the maximum firmware
        public Version Maxfw => _maxfw;

        //gets or sets for the minimum hardware version (integer)
        [XmlAttribute]
        public int? Minhw { get; set; }

        //gets or sets for the maximum hardware version (integer)
        [XmlAttribute]
        public int? Maxhw { get; set; }

        /// <summary>
        /// Checks to see if both the firmware and the hardware are within their ranges
        /// </summary>
        /// <param name="fwVersion">Firmware version which is the loaded one on the device</param>
        /// <param name="hwVersion">Hardware version which is the loaded one on the device</param>
        /// <returns>true, if both hardware and firmware are inside their ranges</returns>
        public bool IsWithinVersionRange(Version fwVersion, int hwVersion)
        {
            // Both checks must pass. The hardware check is skipped once the firmware check fails.
            if (!IsWithinFirmwareRange(fwVersion) || !IsWithinHardwareRange(hwVersion))
                return false;
            return true;
        }

        /// <summary>
        /// Checks to see if a firmware is within a range based on its minimum and maximum
        /// </summary>
        /// <param name="firmwareVersion">Firmware version for the device</param>
        /// <returns>true if the firmware is inbetween the minimum and the maximum</returns>
        public bool IsWithinFirmwareRange(Version firmwareVersion)
        {
            // Unset bounds are passed through as null.
            return Utils.IsBetween(firmwareVersion, Minfw, Maxfw);
        }

        /// <summary>
        /// Checks to see if the hardware is within a range by its minimum and maximum
        /// </summary>
        /// <param name="hardwareVersion">Hardware version for the device</param>
        /// <returns>true if the hardware is inbetween the minimum and the maximum</returns>
        public bool IsWithinHardwareRange(int hardwareVersion)
        {
            // Minhw and Maxhw may be null and are passed through as such.
            return Utils.IsBetween(hardwareVersion, Minhw, Maxhw);
        }
    }
}
