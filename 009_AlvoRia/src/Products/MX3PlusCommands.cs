/*
 * Builds the serial commands for one device family, each static method returning a new command
 * object that pairs a command byte with an optional payload. Config access here goes through
 * PasswordEntryCommand, and there is a separate command to keep config mode alive. Volume is read
 * through a command typed to VolumeLevel and written as a single byte. Test-function requests
 * share TestFunctionCommand and use sub-command bytes 3 and 4. ParseDtmfMonitorData reads incoming
 * messages and returns null when the first byte does not match.
 */
using System;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using AlvoRia.Products.Data;
using AlvoRia.Utils;

namespace AlvoRia.Products
{
    /// <summary>
    /// MX3+ communication commands.
    /// </summary>
    public class MX3PlusCommands
    {
        public const byte TestFunctionCommand = 0xc2;

        /// <summary>
        /// Unlike the other builders here, this one returns a PasswordEntryCommand and sets
        /// TimeoutOverride to 2000 in the initializer.
        /// </summary>
        public static PasswordEntryCommand EnterConfigMode() => new PasswordEntryCommand(0xd1)
        {
            TimeoutOverride = 2000
        };

        public static SerialDataCommand ExitConfigMode() => new SerialDataCommand(0x00);

        /// <summary>
        /// Sends 0xd5 with no payload.
        /// </summary>
        public static SerialDataCommand KeepConfigModeAlive() => new SerialDataCommand(0xd5);

        public static ReadParameterCommand ReadParameter(ParameterBaseControl pbc) => new ReadParameterCommand(0x91, pbc);

        public static WriteParameterCommand WriteParameter(ParameterBaseControl pbc) => new WriteParameterCommand(0x90, pbc);

        /// <summary>
        /// The software-info byte here is 0x04, not the 0x17 used by the other command classes in
        /// this folder.
        /// </summary>
        public static ReadSwInfoCommand ReadSwInfo() => new ReadSwInfoCommand(0x04);

        public static ReadHwInfoCommand ReadHwInfo() => new ReadHwInfoCommand(0x1B);

        /// <summary>
        /// Uses command byte 0xd6 rather than 0x30; the setting goes in as one cast byte, where
        /// Factory and Heab are 0 and EN81_21_Fra is 5.
        /// </summary>
        public static FactoryDefaultCommand FactoryDefault(FactoryDefaultSetting setting) => new FactoryDefaultCommand(0xd6, (byte)setting)
        {
            TimeoutOverride = 2000
        };

        public static SerialDataCommand ConnectedIndication() => new SerialDataCommand(0xd0);

        public static SerialDataCommand TestFunctionModeLogin() => new SerialDataCommand(0xc0);

        public static SerialDataCommand TestFunctionModeLogout() => new SerialDataCommand(0xc1);

        public static SerialDataCommand AbortSimulatedAlarm() => new SerialDataCommand(0xc6);

        public static SimulateAlarmCommand SimulateAlarm(Enum alarmType, string number, SimulateAlarmCommand.CallingInterface callingInterface)
        {
            // 4 is the SimulateAlarm sub-command value, written as a literal.
            return new SimulateAlarmCommand(TestFunctionCommand, alarmType, 4, number, callingInterface);
        }

        public static SerialDataCommand ClearActiveAlarm() => new SerialDataCommand(TestFunctionCommand, new byte[] { 3 });

        /// <summary>
        /// The type argument VolumeLevel types the reply of this command; the request itself is
        /// only 0xd3.
        /// </summary>
        public static SerialDataCommand<VolumeLevel> ReadDataVolume() => new SerialDataCommand<VolumeLevel>(0xd3);

        /// <summary>
        /// Any byte from 0 to 255 is sent unchanged, because this method applies no range check.
        /// </summary>
        public static SerialDataCommand SetVolumeLevel(byte volume) => new SerialDataCommand(0xd4, new byte[] { volume });

        public static DtmfMonitorData ParseDtmfMonitorData(SlProtocolMessage message)
        {
            // When the first byte is 0xC5, Data must have at least four bytes, with Data[2] and
            // Data[3] passed on. Any other first byte returns null.
            if (message.Data[0] == 0xC5)
            {
                return new DtmfMonitorData(message.Data[2], message.Data[3]);
            }

            return null;
        }

        public enum FactoryDefaultSetting
        {
            Factory,
            /// <summary>
            /// Heab is an alias of Factory at 0, so ToString on 0 can return either name.
            /// </summary>
            Heab = Factory,
            Dordebex,
            EN81_21_Swe,
            EN81_21_Nor,
            EN81_21_Eng,
            EN81_21_Fra
        }

        public enum AlarmSimulationTypes
        {
            [Display(nameof(LanguageKeys.DTMF_MONITOR))]
            DtmfMonitor = -1,
            [Display(nameof(LanguageKeys.EMERGENCY_ALARM_SIMULATION))]
            Emergency,
            [Display(nameof(LanguageKeys.TEST_ALARM))]
            TestAlarm,
            [Display(nameof(LanguageKeys.CALLBACK))]
            [Models.AlarmSimulator.CallbackEnum]
            Callback,
            [Display(nameof(LanguageKeys.BATTERY_FAILURE))]
            BatteryFail,
            [Display(nameof(LanguageKeys.MIC_SPEAKER_FAILURE))]
            MicSpeakerFailure,
            [Display(nameof(LanguageKeys.RECEIPT_ON_VOICE_CALL))]
            ReceiptOnVoiceCall,
            [Display(nameof(LanguageKeys.MAINTENANCE))]
            Maintenance,
            [Display(nameof(LanguageKeys.STUCK_BUTTON))]
            StuckButton,
            [Display(nameof(LanguageKeys.MAINS_FAILURE))]
            MainsFailure
        }

        public enum TestFunctionSubCommands
        {
            MicSpeakerCheck,
            ReadStatus,
            OutputControl,
            ClearActiveAlarm,
            SimulateAlarm
        }
    }
}
