/*
 * Describes one firmware image being written to a device: the target product, sector range and
 * start address, the image bytes and their file type, the erase mode, and progress as
 * AddressCurrent and BytesWritten. ProductId uses NO_PRODUCT_ID (-1) for no device.
 */
namespace AlvoRia.Services.DeviceFirmware.USBDevice
{
    public class BootLoaderData
    {
        public const int NO_PRODUCT_ID = -1;

        public int ProductId { get; set; }
        public byte SectorStart { get; set; }
        public byte SectorEnd { get; set; }
        public int AddressStart { get; set; }
        public int AddressCurrent { get; set; }
        public int AppSize { get; set; }
        public byte[] Firmware { get; set; }
        public FileType BlobType { get; set; }
        public EraseApplicationType EraseAppType { get; set; }
        public int BytesWritten { get; set; }

        public enum FileType
        {
            Bin,
            Slcf,
            None
        };

        public enum EraseApplicationType
        {
            EraseAppOnly,
            EraseAppAndBootloader
        }
    }
}
