using System;

namespace AlvoRia.Models.BLE
{
    /// <summary>
    /// What a device advertises about itself, as ManufacturerDataParser reads it.
    /// </summary>
    public class ManufacturerData
    {
        public ushort VendorId { get; set; }
        public int Id { get; set; }
        public Version Fw { get; set; }
        public Version Hw { get; set; }
        public string Serial { get; set; }
        public bool SupportBleBootloader { get; set; }
        public bool IsInBootloader { get; set; }
    }
}
