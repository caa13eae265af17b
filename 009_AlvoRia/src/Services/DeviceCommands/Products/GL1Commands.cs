/*
 * Static factories that each wrap a USB protocol message, built from a message code and an
 * optional payload, in a SerialDataCommand. No state is kept, so each call returns a new command.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Services.ComInterfaces;

namespace AlvoRia.Services.DeviceCommands.Products
{
    public class GL1Commands
    {
        public static SerialDataCommand EraseFirmwareCommand(byte[] data)
        {
            return new SerialDataCommand(new USBProtocolMessage(0x02, data));
        }

        public static SerialDataCommand FirmwareBlankCheckCommand(byte[] data)
        {
            return new SerialDataCommand(new USBProtocolMessage(0x03, data));
        }

        public static SerialDataCommand WriteFirmwareBlockCommand(byte[] data)
        {
            return new SerialDataCommand(new USBProtocolMessage(0x04, data));
        }

        public static SerialDataCommand FirmwareGetHwInfoCommand()
        {
            return new SerialDataCommand(new USBProtocolMessage(0x1B));
        }

        /// <summary>
        /// Uses the same message code as WriteFirmwareBlockCommand; only the payload tells the two
        /// requests apart.
        /// </summary>
        public static SerialDataCommand FirmwareGetSwInfoCommand(byte[] data)
        {
            return new SerialDataCommand(new USBProtocolMessage(0x04, data));
        }

        public static SerialDataCommand FirmwareGetBlInfoCommand()
        {
            return new SerialDataCommand(new USBProtocolMessage(0x72));
        }

        public static SerialDataCommand FirmwareRebootCommand(byte[] data)
        {
            return new SerialDataCommand(new USBProtocolMessage(0x06, data));
        }

        public static SerialDataCommand EnterUSBConfigMode()
        {
            return new SerialDataCommand(new USBProtocolMessage(0x01));
        }

        public static SerialDataCommand ExitUSBConfigMode()
        {
            return new SerialDataCommand(new USBProtocolMessage(0x00));
        }

        /// <summary>
        /// A blType of 0 or 1 selects message 0x71, and any value from 2 up selects 0x73; for
        /// example, blType 2 gives 0x73.
        /// </summary>
        public static SerialDataCommand EnterFirmwareBootloaderCommand(byte blType)
        {
            if (blType <= 1)
                return new SerialDataCommand(new USBProtocolMessage(0x71));

            return new SerialDataCommand(new USBProtocolMessage(0x73));
        }
    }
}
