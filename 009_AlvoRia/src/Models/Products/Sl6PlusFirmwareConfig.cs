/*
 * Fills the SL6Plus firmware update settings. The constructor points each command slot it sets at
 * an SL6Plus command, then sets the reply-code names, bootloader type range, version lengths,
 * image layout and block sizes. Because base() runs first, any value assigned here overrides what
 * the base constructor set.
 */
using System.Collections.Generic;
using AlvoRia.ComInterfaces;
using AlvoRia.Services.DeviceFirmware;
using AlvoRia.Services.DeviceFirmware.USBDevice;
using Unity;

namespace AlvoRia.Models.Products
{
    [ContextResolution(typeof(FirmwareConfig), typeof(SL6Plus))]
    public class Sl6PlusFirmwareConfig : FirmwareConfig
    {
        public Sl6PlusFirmwareConfig() : base()
        {
            // Plain, P2, USB and BLE variants each get their own SL6Plus command, so each path is
            // set here on its own.
            CreateEnterBootloaderCommand = SL6PlusCommands.EnterFirmwareBootloaderCommand;
            CreateEnterBootloaderP2Command = SL6PlusCommands.EnterFirmwareP2BootloaderCommand;
            CreateEraseFirmwareCommand = SL6PlusCommands.EraseFirmwareCommand;
            CreateEraseFirmwareP2Command = SL6PlusCommands.EraseFirmwareP2Command;
            CreateBlankCheckCommand = SL6PlusCommands.FirmwareBlankCheckCommand;
            CreateWriteBlockCommand = SL6PlusCommands.WriteFirmwareBlockCommand;
            CreateWriteBlockP2Command = SL6PlusCommands.WriteFirmwareBlockP2Command;
            CreateGetHardwareInfoCommand = SL6PlusCommands.FirmwareGetHwInfoCommand;
            CreateGetHardwareInfoExtendedUSBCommand = SL6PlusCommands.FirmwareGetHwInfoExtendedUSBCommand;
            CreateGetHardwareInfoExtendedBLECommand = SL6PlusCommands.FirmwareGetHwInfoExtendedBLECommand;
            CreateGetSoftwareInfoCommand = SL6PlusCommands.FirmwareGetSwInfoCommand;
            CreateGetBootloaderInfoUSBCommand = SL6PlusCommands.FirmwareGetBlInfoUSBCommand;
            CreateGetBootloaderInfoP2USBCommand = SL6PlusCommands.FirmwareGetBlInfoP2USBCommand;
            CreateGetFirmwareBlInfoCommand = SL6PlusCommands.FirmwareGetBlInfoCommand;
            CreateGetFirmwareBlInfoBLECommand = SL6PlusCommands.FirmwareGetBlInfoBLECommand;
            CreateFirmwareRebootCommand = SL6PlusCommands.FirmwareRebootCommand;
            CreateGetProductInfoUSBCommand = SL6PlusCommands.FirmwareGetProductInfoUSBCommand;
            CreateGetProductInfoBLCommand = SL6PlusCommands.FirmwareGetProductInfoBLCommand;
            CreateEnterBLEBootloaderCommand = SL6PlusCommands.EnterBLEBootloaderCommand;
            CreateEraseBLECommand = SL6PlusCommands.EraseBLECommand;
            CreateWriteBlockBLECommand = SL6PlusCommands.WriteFirmwareBlockBLECommand;
            CreateRebootBLECommand = SL6PlusCommands.RebootBLECommand;
            // Maps reply status bytes to message keys. The 0x00 entry matches
            // ReplySuccessStatusCode below, and a code missing from this table has no entry.
            FirmwareResponseMessages = new Dictionary<int, string>()
            {
                { 0x00, "FIRMWARE_SUCCESS_RESPONSE" },
                { 0x0c, "FIRMWARE_UNKNOWN_COMMAND_RESPONSE" },
                { 0x0d, "FIRMWARE_ADDRESS_OUT_OF_RANGE_RESPONSE" },
                { 0x0e, "FIRMWARE_INVALID_ERASE_SECTORS_RESPONSE" },
                { 0x0f, "FIRMWARE_FAILED_TO_VERIFY_BLOCK_RESPONSE" },
                { 0x10, "FIRMWARE_CRC_CHECK_FAILED" },
                { 0x11, "FIRMWARE_APPLICATION_CRC_CHECK_FAILED" },
            };
            BootLoaderTypeMin = (byte)1;
            BootLoaderTypeMax = (byte)3;
            SWVersionLength = 2;
            BLVersionLength = 2;
            HWVersionExtendedResponse = 0xff;
            EraseAppType = BootLoaderData.EraseApplicationType.EraseAppOnly;
            ReplySuccessStatusCode = 0x00;
            SectorStartBin = 5;
            SectorEndBin = 29;
            // The image starts at 0x005000 and spans 0x07B000, so it ends at 0x080000. That size
            // is an exact multiple of both block sizes below: 984 × 512 and 123 × 4096.
            AddressStartBin = 0x005000;
            AppSizeBin = 0x07B000;
            // The USB block size is 512 and the BLE block size is 4096, eight times as large.
            USBBlockSize = 512;
            BLEBlockSize = 4096;
        }
    }
}
