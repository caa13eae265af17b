using AlvoRia.ComInterfaces;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.ComInterfaces;

namespace AlvoRia.Services.DeviceCommands.Products
{
    /// <summary>
    /// Config-mode commands pass a bare message ID to SerialDataCommand. USB and bootloader
    /// commands are wrapped in a USBProtocolMessage. The two families are not interchangeable.
    /// </summary>
    public class GL6Commands
    {
        /// <summary>
        /// Config mode is entered through a password command (ID 1). EnterUSBConfigMode uses a
        /// separate USB message (0x01).
        /// </summary>
        public static PasswordEntryCommand EnterConfigMode()
        {
            return new PasswordEntryCommand(1);
        }

        public static SerialDataCommand ExitConfigMode()
        {
            return new SerialDataCommand(0);
        }

        public static ReadSwInfoCommand ReadSwInfo()
        {
            return new ReadSwInfoCommand(4);
        }

        public static ReadHwInfoCommand ReadHwInfo()
        {
            return new ReadHwInfoCommand(27);
        }

        /// <summary>
        /// Reads use ID 0x91 and writes use 0x90. The ParameterBaseControl decides which parameter
        /// is addressed and how its value is encoded.
        /// </summary>
        public static ReadParameterCommand ReadParameter(ParameterBaseControl pbc)
        {
            return new ReadParameterCommand(0x91, pbc);
        }

        public static WriteParameterCommand WriteParameter(ParameterBaseControl pbc)
        {
            return new WriteParameterCommand(0x90, pbc);
        }

        /// <summary>
        /// Erase firmware command
        /// Erase flash from start address to end of memory
        /// Start address 4 Bytes, MSB first
        ///
        /// [@COMSPEC]
        /// MSG = 0x02
        /// VAL (MSB) = 4 Bytes Start Address (Hex)
        /// VAL (LSG) = 4 Bytes Start Address (Hex)
        /// [@ENDCOMSPEC]
        /// </summary>
        /// <param name="data">start address of the erasing as Big Endian</param>
        /// <returns>SerialDataCommand</returns>
        public static SerialDataCommand EraseFirmwareCommand(byte[] data)
        {
            // The address bytes are passed on untouched. A little-endian address would erase from
            // a different start.
            return new SerialDataCommand(new USBProtocolMessage(0x02, data));
        }

        /// <summary>
        /// Check firmware area for empty
        /// Start address 4 Bytes, MSB first
        /// NumberOfBytes 1 Byte uInt8, MSB first
        ///
        /// [@COMSPEC]
        /// MSG = 0x03
        /// VAL (MSB) = 4 Bytes Start Address (Hex)
        /// VAL = 4 Bytes Start Address (Hex)
        /// VAL = 4 Bytes Start Address (Hex)
        /// VAL (LSB) = 4 Bytes Start Address (Hex)
        /// VAL = (uInt8) Number of tested Bytes
        /// [@ENDCOMSPEC]
        /// </summary>
        /// <param name="data">start address of the erasing as Big Endian</param>
        /// <returns>SerialDataCommand</returns>
        public static SerialDataCommand FirmwareBlankCheckCommand(byte[] data)
        {
            // The payload needs the 4 address bytes followed by one count byte. This method does
            // not check its length.
            return new SerialDataCommand(new USBProtocolMessage(0x03, data));
        }

        /// <summary>
        /// Sets the firmware block to be written. Address is an offset from start of FW area.
        /// Start address 4 Bytes, MSB first
        ///
        /// [@COMSPEC]
        /// MSG = 0x04
        /// VAL (MSB) = 4 Bytes Start Address (Hex)
        /// VAL = 4 Bytes Start Address (Hex)
        /// VAL = 4 Bytes Start Address (Hex)
        /// VAL (LSB) = 4 Bytes Start Address (Hex)
        /// VAL (0-128) = Data Bytes up to 128
        /// [@ENDCOMSPEC]
        /// </summary>
        /// <param name="data">start address of the writing as Big Endian, with datablock</param>
        /// <returns>SerialDataCommand</returns>
        public static SerialDataCommand WriteFirmwareBlockCommand(byte[] data)
        {
            // Here the payload is the 4-byte offset followed by up to 128 data bytes, so at most
            // 132 bytes. The length is not checked here.
            return new SerialDataCommand(new USBProtocolMessage(0x04, data));
        }

        /// <summary>
        /// Read Firmware Hardware Info
        ///
        /// [@COMSPEC]
        /// MSG = 0x1B (same as if entered in config mode)
        /// VAL = 0x00 (Mobile connect module placeholder)
        /// [@ENDCOMSPEC]
        /// </summary>
        /// <returns>SerialDataCommand</returns>
        public static SerialDataCommand FirmwareGetHwInfoCommand()
        {
            return new SerialDataCommand(new USBProtocolMessage(0x1B));
        }

        /// <summary>
        /// Read Firmware Software Info
        ///
        /// [@COMSPEC]
        /// MSG = 0x04 (same as if entered in config mode)
        /// VAL = 0x00 (Mobile connect module placeholder)
        /// [@ENDCOMSPEC]
        /// </summary>
        /// <param name="data">address of the firmware to be checked. 0x01 == GSM, (Mobile connect module placeholder) == BT, 0x00 == MainUnit</param>
        /// <returns>SerialDataCommand</returns>
        public static SerialDataCommand FirmwareGetSwInfoCommand(byte[] data)
        {
            // This shares ID 0x04 with WriteFirmwareBlockCommand. The device can only tell them
            // apart by the state it is in and by the payload.
            return new SerialDataCommand(new USBProtocolMessage(0x04, data));
        }

        /// <summary>
        /// Read Boot Loader Firmware Info
        ///
        /// [@COMSPEC]
        /// MSG = 0x72
        /// VAL = 0x00
        /// [@ENDCOMSPEC]
        /// </summary>
        /// <returns>SerialDataCommand</returns>
        public static SerialDataCommand FirmwareGetBlInfoCommand()
        {
            return new SerialDataCommand(new USBProtocolMessage(0x72));
        }

        /// <summary>
        /// Firmware only command.
        /// Reboots Main Unit into BootLoader BootMode
        ///
        /// [@COMSPEC]
        /// MSG = 6
        /// VAL = 0x00 (Mobile connect module placeholder)
        /// [@ENDCOMSPEC]
        /// </summary>
        /// <param name="data">address of unit to reboot into bootloader. 0x01 == GSM, (Mobile connect module placeholder) == BT, 0x00 == MainUnit</param>
        /// <returns>SerialDataCommand</returns>
        public static SerialDataCommand FirmwareRebootCommand(byte[] data)
        {
            // The first payload byte selects which unit reboots. The constants are listed in the
            // summary above.
            return new SerialDataCommand(new USBProtocolMessage(0x06, data));
        }

        public static SerialDataCommand EnterUSBConfigMode()
        {
            return new SerialDataCommand(new USBProtocolMessage(0x01));
        }

        /// <summary>
        /// Mirrors EnterUSBConfigMode: 0x01 enters USB config mode and 0x00 leaves it.
        /// </summary>
        public static SerialDataCommand ExitUSBConfigMode()
        {
            return new SerialDataCommand(new USBProtocolMessage(0x00));
        }

        public static SerialDataCommand EnterFirmwareBootloaderCommand(byte blType)
        {
            // blType 0 and 1 select 0x71. Any higher value selects 0x73.
            if (blType <= 1)
                return new SerialDataCommand(new USBProtocolMessage(0x71));

            return new SerialDataCommand(new USBProtocolMessage(0x73));
        }
    }
}
