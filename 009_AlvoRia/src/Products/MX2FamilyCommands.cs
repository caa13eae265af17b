/*
 * Builds the serial commands for one device family, each static method returning a new command
 * object around a fixed command byte and an optional payload, so a caller can change one object
 * without affecting any other. Test-function requests all use TestFunctionCommand and are told
 * apart by their first payload byte. ParseDtmfMonitorData handles the reverse direction, reading
 * an incoming SlProtocolMessage. The nested enums supply the values that are cast into payloads or
 * passed to SimulateAlarm.
 */
using System;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using AlvoRia.Utils;

namespace AlvoRia.Products
{
    /// <summary>
    /// MX2 family communication commands.
    /// </summary>
    public class MX2FamilyCommands
    {
        public const byte TestFunctionCommand = 0xc2;

        public static SerialDataCommand EnterConfigMode() => new SerialDataCommand(0x01);

        public static SerialDataCommand ExitConfigMode() => new SerialDataCommand(0x00);

        public static ReadSwInfoCommand ReadSwInfo() => new ReadSwInfoCommand(0x17);

        public static ReadHwInfoCommand ReadHwInfo() => new ReadHwInfoCommand(0x1B);

        /// <summary>
        /// Uses the same command byte as EnterConfigMode but adds a payload; new byte[2] is two
        /// zero bytes.
        /// </summary>
        public static SerialDataCommand EnterTestMode() => new SerialDataCommand(0x01, new byte[2]);

        public static SerialDataCommand ExitTestMode() => new SerialDataCommand(0x00, new byte[2]);

        public static ReadParameterCommand ReadParameter(ParameterBaseControl pbc) => new ReadParameterCommand(0x91, pbc);

        public static WriteParameterCommand WriteParameter(ParameterBaseControl pbc) => new WriteParameterCommand(0x90, pbc);

        /// <summary>
        /// The cast puts the enum value into one data byte: Factory and its alias Heab both give 0,
        /// and EN81_21_Fra gives 5. The object initializer sets TimeoutOverride after the
        /// constructor has run.
        /// </summary>
        public static FactoryDefaultCommand FactoryDefault(FactoryDefaultSetting setting) => new FactoryDefaultCommand(0x30, (byte)setting)
        {
            TimeoutOverride = 2000
        };

        public static SerialDataCommand TestFunctionModeLogin() => new SerialDataCommand(0xc0);

        public static SerialDataCommand TestFunctionModeLogout() => new SerialDataCommand(0xc1);

        public static SerialDataCommand AbortSimulatedAlarm() => new SerialDataCommand(0xc6);

        public static SimulateAlarmCommand SimulateAlarm(Enum alarmType, string number, SimulateAlarmCommand.CallingInterface callingInterface)
        {
            // The literal 4 equals TestFunctionSubCommands.SimulateAlarm, but the enum is not used
            // here, so renumbering the enum does not change the byte that is sent.
            return new SimulateAlarmCommand(TestFunctionCommand, alarmType, 4, number, callingInterface);
        }

        public static SerialDataCommand ClearActiveAlarm() => new SerialDataCommand(TestFunctionCommand, new byte[] { 3 });

        public static DtmfMonitorData ParseDtmfMonitorData(SlProtocolMessage message)
        {
            // When the first byte is 0xC5, Data must hold at least four bytes, and byte 1 is
            // skipped. For example, {0xC5, x, 0x12, 0x34} gives DtmfMonitorData(0x12, 0x34). Any
            // other first byte returns null, so callers must check for null.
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
            /// Heab shares the value 0 with Factory, so calling ToString on a value of 0 can return
            /// either name.
            /// </summary>
            Heab = Factory,
            Dordebex,
            EN81_21_Swe,
            EN81_21_Nor,
            [Services.DeviceConfiguration.FactoryDefaultOption(nameof(LanguageKeys.FACTORY_DEFAULT))]
            EN81_21_Eng,
            [Services.DeviceConfiguration.FactoryDefaultOption(nameof(LanguageKeys.FRENCH))]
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
