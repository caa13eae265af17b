/*
 * Fills the shared firmware-update settings for the GL6 product. The constructor wires each
 * firmware step's command factory to a matching GL6Commands member and sets the bootloader,
 * version-length, binary-layout and USB transfer values that the FirmwareConfig base exposes.
 */
using AlvoRia.Services.DeviceCommands.Products;
using AlvoRia.Services.DeviceFirmware;

namespace AlvoRia.Models.Products.GL6
{
    [ContextResolution(typeof(FirmwareConfig), typeof(AlvoRia.Models.Products.GL6.GL6))]
    public class GL6FirmwareConfig : FirmwareConfig
    {
        public GL6FirmwareConfig()
        {
            // These factories are assigned as method groups and are not invoked here, so each
            // command is only built when the base settings' consumer calls the delegate.
            CreateEnterBootloaderCommand = GL6Commands.EnterFirmwareBootloaderCommand;
            CreateEraseFirmwareCommand = GL6Commands.EraseFirmwareCommand;
            CreateBlankCheckCommand = GL6Commands.FirmwareBlankCheckCommand;
            CreateWriteBlockCommand = GL6Commands.WriteFirmwareBlockCommand;
            CreateGetHardwareInfoCommand = GL6Commands.FirmwareGetHwInfoCommand;
            CreateGetSoftwareInfoCommand = GL6Commands.FirmwareGetSwInfoCommand;
            CreateGetBootloaderInfoUSBCommand = GL6Commands.FirmwareGetBlInfoCommand;
            CreateFirmwareRebootCommand = GL6Commands.FirmwareRebootCommand;

            // Minimum and maximum form an inclusive-looking pair, 1 to 2.
            BootLoaderTypeMin = 1;
            BootLoaderTypeMax = 2;
            SWVersionLength = 2;
            BLVersionLength = 2;

            // Sector bounds, start address and application size describe the binary layout
            // together.
            SectorStartBin = 5; 
            SectorEndBin = 28;
            AddressStartBin = 0x5000;
            AppSizeBin = 0x73000;
            USBBlockSize = 512;
            ReplySuccessStatusCode = 0x00;
        }
    }
}
