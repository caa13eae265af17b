using AlvoRia.ComInterfaces;
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.ComInterfaces;
using System;
using commonProtocol = AlvoRia.Products.CommonSerialDataCommands.Protocol;

namespace AlvoRia.Products
{
    /// <summary>
    /// Encapsulates all commands for the SL6.
    /// </summary>
    public class SL6Commands
    {
        /// <summary>
        /// Each value is sent as the single option byte of FactoryDefault. The values are not
        /// contiguous, so an entry added without an explicit value takes the previous value plus
        /// one; after SpecialWelvevio that would be 21.
        /// </summary>
        public enum FactoryDefaultSetting
        {
            Factory = 0x00,
            Heab = Factory,
            Dordebex = 0x01,
            EN81_21_Swe = 2,
            EN81_21_Nor = 3,
            EN81_21_Eng = 4,
            SpecialDk1 = 10,
            SpecialDk2 = 11,
            SpecialWelvevio = 20
        }

        /// <summary>
        /// Sub-command bytes sent as the data of TestFunctionCommand.
        /// </summary>
        public enum TestFunctionSubCommands
        {
            ClearActiveAlarm = 0x02
        }

        /// <summary>
        /// Only DtmfMonitor has an explicit value, and the rest count up from it: Emergency is 0,
        /// TestAlarm 1, Callback 2 and StuckButton 8. Inserting or reordering an entry shifts the
        /// value of every entry after it.
        /// </summary>
        public enum AlarmSimulationTypes
        {
            [Display("DTMF_MONITOR")]
            DtmfMonitor = -1,

            [Display("EMERGENCY_ALARM_SIMULATION")]
            Emergency,

            [Display("TEST_ALARM")]
            TestAlarm,

            [Display("CALLBACK")]
            [CallbackEnum]
            Callback,

            [Display("MIC_SPEAKER_FAILURE")]
            MicSpeakerFailure,

            [Display("BATTERY_FAILURE")]
            BatteryFail,

            [Display("RECEIPT_ON_VOICE_CALL")]
            ReceiptOnVoiceCall,

            [Display("MAINTENANCE")]
            Maintenance,

            [Display("MAINS_FAILURE")]
            MainsFailure,

            [Display("STUCK_BUTTON")]
            StuckButton
        };

	/// <summary>
	/// Shared by SimulateAlarm, ClearActiveAlarm and ReadMainUnitStatus. The last two differ only
	/// in the single data byte they send with it: 0x02 and 0x00.
	/// </summary>
	public const byte TestFunctionCommand = 0xC2;
	/// <summary>
	/// ParseDtmfMonitorData compares this against the first data byte of an incoming message.
	/// </summary>
	public const byte DtmfMonitorDataCommand = 0xC3;

        /// <summary>
        /// Initializes a SerialDataCommand to enter config mode.
        /// </summary>
        /// <returns>The command used to enter config mode.</returns>
        public static PasswordEntryCommand EnterConfigMode()
        {
            return new PasswordEntryCommand(commandByte: 0x01);
        }

        /// <summary>
        /// Initializes a SerialDataCommand to exit config mode.
        /// </summary>
        /// <returns>The command used to exit config mode.</returns>
        public static SerialDataCommand ExitConfigMode()
        {
            return new SerialDataCommand(0x00);
        }

        /// <summary>
        /// Initializes a command used to read the SW info.
        /// </summary>
        /// <returns>The command used to read the SW info.</returns>
        public static ReadSwInfoCommand ReadSwInfo()
        {
            return new ReadSwInfoCommand(commandByte: 0x04);
        }

        /// <summary>
        /// Initializes a command used to read the HW info.
        /// </summary>
        /// <returns>The command used to read the HW info.</returns>
        public static ReadHwInfoCommand ReadHwInfo()
        {
            return new ReadHwInfoCommand(commandByte: 0x1B);
        }

        /// <summary>
        /// Initializes a SerialDataCommand to enter test mode.
        /// </summary>
        /// <returns>The command used to enter test mode.</returns>
        public static SerialDataCommand EnterTestMode()
        {
            return new SerialDataCommand(0x02);
        }

        /// <summary>
        /// Initializes a SerialDataCommand to exit test mode.
        /// </summary>
        /// <returns>The command used to exit test mode.</returns>
        public static SerialDataCommand ExitTestMode()
        {
            return new SerialDataCommand(0x03);
        }

        /// <summary>
        /// Initializes a SerialDataCommand used to read parameters.
        /// </summary>
        /// <param name="pbc">The parameter to read.</param>
        /// <returns>The command used to read parameters.</returns>
        public static ReadParameterCommand ReadParameter(ParameterBaseControl pbc)
        {
            return new ReadParameterCommand(
                0x91,
                pbc
            );
        }

        /// <summary>
        /// Initializes a SerialDataCommand used to write parameters.
        /// </summary>
        /// <param name="pbc">The parameter to write.</param>
        /// <returns>The command used to write parameters.</returns>
        public static WriteParameterCommand WriteParameter(ParameterBaseControl pbc)
        {
            return new WriteParameterCommand(
                0x90,
                pbc
            );
        }

        /// <summary>
        /// Initializes a SerialDataCommand used to set current settings to factory default.
        /// </summary>
        /// <returns>The command used to set current settings to factory default.</returns>
        public static FactoryDefaultCommand FactoryDefault(FactoryDefaultSetting setting)
        {
            // The cast to byte is unchecked, so an enum value above 255 would wrap instead of
            // failing. All current values fit.
            return new FactoryDefaultCommand(0x05, (byte)setting);
        }

        /// <summary>
        /// Initializes a SerialDataCommand to enter test function mode.
        /// </summary>
        /// <returns>The command used to enter test function mode.</returns>
        public static SerialDataCommand TestFunctionModeLogin()
        {
            return new SerialDataCommand(0xC0);
        }

        /// <summary>
        /// Initializes a SerialDataCommand to exit test function mode.
        /// </summary>
        /// <returns>The command used to exit test function mode.</returns>
        public static SerialDataCommand TestFunctionModeLogout()
        {
            return new SerialDataCommand(0xC1);
        }

        /// <summary>
        /// Initializes a SerialDataCommand used to simulate alarms.
        /// </summary>
        /// <param name="alarmType">Alarm type.</param>
        /// <param name="number">Phone number to call, nullable.</param>
        /// <param name="callingInterface">Interface to use for the call.</param>
        /// <returns>The command used to simulate alarms.</returns>
        public static SimulateAlarmCommand SimulateAlarm(Enum alarmType, string number, SimulateAlarmCommand.CallingInterface callingInterface)
        {
            // alarmType is the base Enum type, so any enum value compiles here. Nothing in this
            // method restricts it to AlarmSimulationTypes.
            return new SimulateAlarmCommand(
                commandByte: TestFunctionCommand,
                alarmType: alarmType,
                subcommand: 0x03,
                number: number,
                callingInterface: callingInterface
            );
        }

        /// <summary>
        /// Initializes a SerialDataCommand used to clear an active alarm.
        /// </summary>
        /// <returns>The command used to clear an active alarm.</returns>
        public static SerialDataCommand ClearActiveAlarm()
        {
            return new SerialDataCommand(TestFunctionCommand, new byte[] { (byte)TestFunctionSubCommands.ClearActiveAlarm });
        }

        /// <summary>
        /// Initializes a SerialDataCommand used to abort simulated alarms.
        /// </summary>
        /// <returns>The command used to abort simulated alarms.</returns>
        public static SerialDataCommand AbortSimulatedAlarm()
        {
            return new SerialDataCommand(0xC4);
        }

        /// <summary>
        /// Initializes a SerialDataCommand used to read the status of the Main Unit.
        /// </summary>
        /// <returns>The command used to read the status of the Main Unit.</returns>
        public static SerialDataCommand ReadMainUnitStatus()
        {
            // new byte[1] sends one zero byte after TestFunctionCommand. That zero is all that
            // separates this request from ClearActiveAlarm.
            return new SerialDataCommand(TestFunctionCommand, new byte[1]);
        }

        /// <summary>
        /// The voice message commands 0x98 to 0x9C are wrapped in a USBProtocolMessage. The two
        /// reads carry no data.
        /// </summary>
        public static SerialDataCommand EraseVoiceMessage(byte[] data) => new SerialDataCommand(new USBProtocolMessage(0x98, data));

        public static SerialDataCommand WriteVoiceMessageInfo(byte[] data) => new SerialDataCommand(new USBProtocolMessage(0x99, data));

        public static SerialDataCommand ReadVoiceMessageInfo() => new SerialDataCommand(new USBProtocolMessage(0x9A));

        public static SerialDataCommand WriteVoiceMessageBlock(byte[] data) => new SerialDataCommand(new USBProtocolMessage(0x9B, data));

        public static SerialDataCommand ReadVoiceMessageBlock() => new SerialDataCommand(new USBProtocolMessage(0x9C));

        // Since this is the MCU bootloader protocol wrapped in USB protocol, it needs to be a USBProtocolMessage
        public static SerialDataCommand EraseFirmwareCommand(byte[] data) => new SerialDataCommand(new USBProtocolMessage(0x02, data)) { TimeoutOverride = 10000 };
        /// <summary>
        /// The P2 erase and write use 0x07 and 0x08 instead of 0x02 and 0x04. Erase keeps the same
        /// 10000 timeout override as the first variant.
        /// </summary>
        public static SerialDataCommand EraseFirmwareP2Command(byte[] data) => new SerialDataCommand(new USBProtocolMessage(0x07, data)) { TimeoutOverride = 10000 };

        public static SerialDataCommand FirmwareBlankCheckCommand(byte[] data) => new SerialDataCommand(new USBProtocolMessage(0x03, data));
        /// <summary>
        /// Unlike erase and reboot, a USB block write gets no timeout override.
        /// </summary>
        public static SerialDataCommand WriteFirmwareBlockCommand(byte[] data) => new SerialDataCommand(new USBProtocolMessage(0x04, data));
        public static SerialDataCommand WriteFirmwareBlockP2Command(byte[] data) => new SerialDataCommand(new USBProtocolMessage(0x08, data));

        public static SerialDataCommand FirmwareGetHwInfoCommand() => new SerialDataCommand(new USBProtocolMessage(0x1B));
        public static SerialDataCommand FirmwareGetHwInfoExtendedUSBCommand() => new SerialDataCommand(new USBProtocolMessage(0xE3));
        /// <summary>
        /// The extended HW info request is 0xE3 on both links. Over BLE it is a plain command, not
        /// wrapped in a USBProtocolMessage.
        /// </summary>
        public static SerialDataCommand FirmwareGetHwInfoExtendedBLECommand() => new SerialDataCommand(0xE3);
        /// <summary>
        /// Inside the USBProtocolMessage this uses the same number, 0x04, as
        /// WriteFirmwareBlockCommand. Only the data differs between the two.
        /// </summary>
        public static SerialDataCommand FirmwareGetSwInfoCommand(byte[] data) => new SerialDataCommand(new USBProtocolMessage(0x04, data));

        public static SerialDataCommand FirmwareGetBlInfoUSBCommand() => new SerialDataCommand(new USBProtocolMessage(0x72));
        public static SerialDataCommand FirmwareGetBlInfoP2USBCommand() => new SerialDataCommand(new USBProtocolMessage(0x00));

        /// <summary>
        /// These are the same numbers as FirmwareGetBlInfoP2USBCommand (0x00) and
        /// FirmwareGetProductInfoUSBCommand (0x01). Here they go in a BootloaderProtocolMessage
        /// with no USB wrapping.
        /// </summary>
        public static SerialDataCommand FirmwareGetBlInfoCommand() => new SerialDataCommand(new BootloaderProtocolMessage(0x00));
        public static SerialDataCommand FirmwareGetProductInfoUSBCommand() => new SerialDataCommand(new USBProtocolMessage(0x01));
        public static SerialDataCommand FirmwareGetProductInfoBLCommand() => new SerialDataCommand(new BootloaderProtocolMessage(0x01));
        /// <summary>
        /// Over BLE, bootloader info is read with the plain command 0xF2, and the bootloader is
        /// entered with 0xF3.
        /// </summary>
        public static SerialDataCommand FirmwareGetBlInfoBLECommand() => new SerialDataCommand(0xF2);

        /// <summary>
        /// Reboot gets the same 10000 timeout override as erase.
        /// </summary>
        public static SerialDataCommand FirmwareRebootCommand(byte[] data) => new SerialDataCommand(new USBProtocolMessage(0x06, data)) { TimeoutOverride = 10000 };

        /// <summary>
        /// These build the same messages as FirmwareGetProductInfoUSBCommand (0x01) and
        /// FirmwareGetBlInfoP2USBCommand (0x00).
        /// </summary>
        public static SerialDataCommand EnterUSBConfigMode() => new SerialDataCommand(new USBProtocolMessage(0x01));
        public static SerialDataCommand ExitUSBConfigMode() => new SerialDataCommand(new USBProtocolMessage(0x00));

        public static SerialDataCommand EnterBLEBootloaderCommand(byte[] data) => new SerialDataCommand(0xF3, data);

        // Since this is the MCU bootloader protocol directly, it does not need to be wrapped in a USBProtocolMessage
        public static SerialDataCommand EraseBLECommand() => new SerialDataCommand(new BootloaderProtocolMessage(0x07, new byte[1])) { TimeoutOverride = 10000 };
        /// <summary>
        /// Over BLE the erase, the block write and the reboot all carry the 10000 timeout override.
        /// The USB block write does not.
        /// </summary>
        public static SerialDataCommand WriteFirmwareBlockBLECommand(byte[] data) => new SerialDataCommand(new BootloaderProtocolMessage(0x08, data)) { TimeoutOverride = 10000 };
        public static SerialDataCommand RebootBLECommand() => new SerialDataCommand(new BootloaderProtocolMessage(0x06, new byte[1])) { TimeoutOverride = 10000 };

        /// <summary>
        /// 0x73 is also sent by EnterFirmwareBootloaderCommand for types above Standard, but there
        /// with no data.
        /// </summary>
        public static SerialDataCommand EnterFirmwareP2BootloaderCommand(byte[] data) => new SerialDataCommand(new USBProtocolMessage(0x73, data));

        public static SerialDataCommand EnterFirmwareBootloaderCommand(byte blType)
        {
            // A byte is compared with the enum cast to int. Every type up to and including
            // Standard gets 0x71, and every higher value gets 0x73.
            if (blType <= (int)commonProtocol.BootloaderTypes.Standard)
            {
                return new SerialDataCommand(new USBProtocolMessage(0x71));
            }
            else
            {
                return new SerialDataCommand(new USBProtocolMessage(0x73));
            }
        }

        /// <summary>
        /// Parses the data in a DTMF monitor message and returns it as an object.
        /// </summary>
        /// <param name="message">The message containing the DTMF data.</param>
        /// <returns>An object with regards to a DTMF monitor.</returns>
        public static DtmfMonitorData ParseDtmfMonitorData(SlProtocolMessage message)
        {
            // Any other message returns null instead of throwing, so callers can pass every
            // received message. A DTMF message needs at least four data bytes. Data[1] is skipped,
            // and a null or empty Data throws.
            if (message.Data[0] != DtmfMonitorDataCommand)
                return null;

            return new DtmfMonitorData(message.Data[2], message.Data[3]);
        }
    }
}
