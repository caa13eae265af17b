/*
 * Firmware update settings for GL1, registered through ContextResolution as the FirmwareConfig for
 * GL1. The constructor takes the base defaults and then replaces each bootloader-step command
 * factory with a GL1 one. It also sets version-length limits, the sector range, the binary's
 * address window and the USB block size.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Services.DeviceCommands.Products;
using AlvoRia.Services.DeviceFirmware;
using Unity;

namespace AlvoRia.Models.Products.GL6
{
    [ContextResolution(typeof(FirmwareConfig), typeof(GL1))]
    public class GL1FirmwareConfig : FirmwareConfig
    {
        public GL1FirmwareConfig() : base()
        {
            //set specific USB commands for GL1
            CreateEnterBootloaderCommand = GL1Commands.EnterFirmwareBootloaderCommand;
            CreateEraseFirmwareCommand = GL1Commands.EraseFirmwareCommand;
            CreateBlankCheckCommand = GL1Commands.FirmwareBlankCheckCommand;
            CreateWriteBlockCommand = GL1Commands.WriteFirmwareBlockCommand;
            CreateGetHardwareInfoCommand = GL1Commands.FirmwareGetHwInfoCommand;
            CreateGetSoftwareInfoCommand = GL1Commands.FirmwareGetSwInfoCommand;
            CreateGetBootloaderInfoUSBCommand = GL1Commands.FirmwareGetBlInfoCommand;
            CreateFirmwareRebootCommand = GL1Commands.FirmwareRebootCommand;

            BootLoaderTypeMin = 0x01;
            BootLoaderTypeMax = 0x02;
            SWVersionLength = 0x02;
            BLVersionLength = 0x02;

            // Sectors 0x05 to 0x1C inclusive are sectors 5 to 28, which is 24 sectors.
            SectorStartBin = 0x05;
            SectorEndBin = 0x1C;

            // The binary starts at 0x5000 and spans 0x73000 bytes (471040), so it ends at 0x78000;
            // at 512 bytes per USB block that size is 920 blocks.
            AddressStartBin = 0x5000;
            AppSizeBin = 0x73000;

            USBBlockSize = 512;

            ReplySuccessStatusCode = 0x00;
        }
    }
}
