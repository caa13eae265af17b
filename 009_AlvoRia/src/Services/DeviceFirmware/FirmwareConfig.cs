/*
 * Describes one device model's firmware update: factory delegates that build each
 * SerialDataCommand of the bootloader protocol, and the numbers that shape the image and its
 * transfer. Delegates taking byte[] get a payload from the caller, the single-byte one gets one
 * value, and parameterless ones build fixed requests. USB, BLE and "P2" variants sit side by side,
 * so one config can describe several bootloader paths. The class holds no logic: an unset delegate
 * stays null and numeric fields stay zero until assigned.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Services.DeviceFirmware.USBDevice;
using System;
using System.Collections.Generic;

namespace AlvoRia.Services.DeviceFirmware
{
    public class FirmwareConfig
    {
        public Func<byte, SerialDataCommand> CreateEnterBootloaderCommand { get; set; }
        public Func<byte[], SerialDataCommand> CreateEnterBootloaderP2Command { get; set; }
        public Func<byte[], SerialDataCommand> CreateEraseFirmwareCommand { get; set; }
        public Func<byte[], SerialDataCommand> CreateEraseFirmwareP2Command { get; set; }
        public Func<byte[], SerialDataCommand> CreateBlankCheckCommand { get; set; }
        public Func<byte[], SerialDataCommand> CreateWriteBlockCommand { get; set; }
        public Func<byte[], SerialDataCommand> CreateWriteBlockP2Command { get; set; }
        public Func<SerialDataCommand> CreateGetHardwareInfoCommand { get; set; }
        public Func<SerialDataCommand> CreateGetHardwareInfoExtendedUSBCommand { get; set; }
        public Func<SerialDataCommand> CreateGetHardwareInfoExtendedBLECommand { get; set; }
        public Func<SerialDataCommand> CreateGetFirmwareBlInfoCommand { get; set; }
        public Func<SerialDataCommand> CreateGetFirmwareBlInfoBLECommand { get; set; }
        public Func<byte[], SerialDataCommand> CreateGetSoftwareInfoCommand { get; set; }
        public Func<SerialDataCommand> CreateGetBootloaderInfoUSBCommand { get; set; }
        public Func<SerialDataCommand> CreateGetBootloaderInfoP2USBCommand { get; set; }
        public Func<SerialDataCommand> CreateGetProductInfoUSBCommand { get; set; }
        public Func<SerialDataCommand> CreateGetProductInfoBLCommand { get; set; }
        public Func<byte[], SerialDataCommand> CreateFirmwareRebootCommand { get; set; }
        public Func<byte[], SerialDataCommand> CreateEnterBLEBootloaderCommand { get; set; }
        public Func<SerialDataCommand> CreateEraseBLECommand { get; set; }
        public Func<byte[], SerialDataCommand> CreateWriteBlockBLECommand { get; set; }
        public Func<SerialDataCommand> CreateRebootBLECommand { get; set; }
        /// <summary>
        /// Forms a min/max pair with BootLoaderTypeMax for bootloader type values.
        /// </summary>
        public byte BootLoaderTypeMin { get; set; }
        public byte BootLoaderTypeMax { get; set; }
        public int BLVersionLength { get; set; }
        public int SWVersionLength { get; set; }
        public byte ReplySuccessStatusCode { get; set; }
        /// <summary>
        /// SectorStartBin, SectorEndBin, AddressStartBin and AppSizeBin have the same kinds and
        /// types as BootLoaderData's SectorStart, SectorEnd, AddressStart and AppSize; the Bin
        /// suffix matches the FileType.Bin case.
        /// </summary>
        public byte SectorStartBin { get; set; }
        public byte SectorEndBin { get; set; }
        public int AddressStartBin { get; set; }
        public int AppSizeBin { get; set; }
        /// <summary>
        /// Block sizes are kept per transport, one for USB writes and one for BLE writes.
        /// </summary>
        public int USBBlockSize { get; set; }
        public int BLEBlockSize { get; set; }
        public int HWVersionExtendedResponse { get; set; }
        public Dictionary<int, string> FirmwareResponseMessages { get; set; }
        public BootLoaderData.EraseApplicationType EraseAppType { get; set; }

        public enum BootTypes
        {
            USBBootloader = 0x02,
            USBAndBLEBootloader = 0x03
        }

        public enum FirmwareResponseCodes
        {
            /// <summary>
            /// unknown
            /// </summary>
            _ = -1,
            Success = 0,
        }
    }
}
