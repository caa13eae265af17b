using System;

namespace AlvoRia.Models.DeviceDiagnostics.Products.Sl6
{
    /// <summary>
    /// A voice station on the bus, as read from its bus unit info.
    /// </summary>
    public class VoiceStationInfo
    {
        public int Address { get; set; }
        public Version FirmwareVersion { get; set; }
        public Version HardwareVersion { get; set; }
        public byte ModelId { get; set; }
        public string SerialNumber { get; set; }
        public byte Status { get; set; }
    }
}
