/*
 * Supplies the SL6 firmware update settings: SL6Commands factories for each bootloader step in the
 * USB, P2 and BLE variants, a map from reply status codes to localization keys, and the sector,
 * address and block constants of the application image. The factories are stored as delegates for
 * the firmware service to call.
 */
using System.Collections.Generic;
using ValviMex.Localization;
using AlvoRia.ComInterfaces;
using AlvoRia.Products;
using AlvoRia.Services.DeviceConfigurationBackup;
using AlvoRia.Services.DeviceFirmware;
using AlvoRia.Services.DeviceFirmware.USBDevice;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(FirmwareConfig), typeof(SL6))]
    public class Sl6FirmwareConfig : FirmwareConfig
    {
        public Sl6FirmwareConfig()
        {
            this.CreateEnterBootloaderCommand = SL6Commands.EnterFirmwareBootloaderCommand;
            this.CreateEnterBootloaderP2Command = SL6Commands.EnterFirmwareP2BootloaderCommand;
            this.CreateEraseFirmwareCommand = SL6Commands.EraseFirmwareCommand;
            this.CreateEraseFirmwareP2Command = SL6Commands.EraseFirmwareP2Command;
            this.CreateBlankCheckCommand = SL6Commands.FirmwareBlankCheckCommand;
            this.CreateWriteBlockCommand = SL6Commands.WriteFirmwareBlockCommand;
            this.CreateWriteBlockP2Command = SL6Commands.WriteFirmwareBlockP2Command;
            this.CreateGetHardwareInfoCommand = SL6Commands.FirmwareGetHwInfoCommand;
            this.CreateGetHardwareInfoExtendedUSBCommand = SL6Commands.FirmwareGetHwInfoExtendedUSBCommand;
            this.CreateGetHardwareInfoExtendedBLECommand = SL6Commands.FirmwareGetHwInfoExtendedBLECommand;
            this.CreateGetSoftwareInfoCommand = SL6Commands.FirmwareGetSwInfoCommand;
            this.CreateGetBootloaderInfoUSBCommand = SL6Commands.FirmwareGetBlInfoUSBCommand;
            this.CreateGetBootloaderInfoP2USBCommand = SL6Commands.FirmwareGetBlInfoP2USBCommand;
            this.CreateGetFirmwareBlInfoCommand = SL6Commands.FirmwareGetBlInfoCommand;
            this.CreateGetFirmwareBlInfoBLECommand = SL6Commands.FirmwareGetBlInfoBLECommand;
            this.CreateFirmwareRebootCommand = SL6Commands.FirmwareRebootCommand;
            this.CreateGetProductInfoUSBCommand = SL6Commands.FirmwareGetProductInfoUSBCommand;
            this.CreateGetProductInfoBLCommand = SL6Commands.FirmwareGetProductInfoBLCommand;
            this.CreateEnterBLEBootloaderCommand = SL6Commands.EnterBLEBootloaderCommand;
            this.CreateEraseBLECommand = SL6Commands.EraseBLECommand;
            this.CreateWriteBlockBLECommand = SL6Commands.WriteFirmwareBlockBLECommand;
            this.CreateRebootBLECommand = SL6Commands.RebootBLECommand; 


            //Mapping of responses
            this.FirmwareResponseMessages = new Dictionary<int, string>()
            {
                { 0, "FIRMWARE_SUCCESS_RESPONSE" },                 //0x0000
                { 0x000C, "FIRMWARE_UNKNOWN_COMMAND_RESPONSE" },    //0x000C
                { 0x000D, "FIRMWARE_ADDRESS_OUT_OF_RANGE_RESPONSE" }, //0x000D
                { 0x000E, "FIRMWARE_INVALID_ERASE_SECTORS_RESPONSE" }, //0x000E
                { 0x000F, "FIRMWARE_FAILED_TO_VERIFY_BLOCK_RESPONSE" }, //0x000F
                { 0x0010, "FIRMWARE_CRC_CHECK_FAILED" }, //0x0010
                { 0x0011, "FIRMWARE_APPLICATION_CRC_CHECK_FAILED" } //0x0011
            };

            // Bootloader type values from 1 to 3 are the configured range.
            this.BootLoaderTypeMin = 1;
            this.BootLoaderTypeMax = 3; //0x0003
            this.SWVersionLength = 2; //0x0002
            this.BLVersionLength = 2; //0x0002
            this.SectorStartBin = 5; // 0x0005
            this.SectorEndBin = 29; // 0x001D
            // Start address plus image size is 20480 + 503808 = 524288 (0x80000), the address just
            // past the application.
            this.AddressStartBin = 20480; // 0x005000
            this.AppSizeBin = 503808; // 0x7B000
            // With these sizes, the 503808-byte image takes 984 USB blocks of 512 bytes or 123 BLE
            // blocks of 4096 bytes.
            this.USBBlockSize = 0x200; // 0x0200
            this.BLEBlockSize = 0x1000; // 0x1000
            this.HWVersionExtendedResponse = 0xFF; // 0xFF
            this.EraseAppType = BootLoaderData.EraseApplicationType.EraseAppOnly;
            // Equals key 0 in FirmwareResponseMessages, which maps to the success message.
            this.ReplySuccessStatusCode = 0x0; // 0x0000
        }
    }
}
