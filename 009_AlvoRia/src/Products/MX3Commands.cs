/*
 * Builds the serial commands for one device family, each static method returning a new object made
 * from a fixed command byte and an optional payload. Every test-function request goes under
 * TestFunctionCommand, and the first payload byte selects the sub-command: 0 for the mic and
 * speaker check, 1 for reading status, 2 for output control, 3 for clearing the alarm and 4 for
 * simulating an alarm. The responses are decoded with ParseDtmfMonitorData and the flag enum
 * MainUnitStatusByte. The other nested enums provide the values that are cast into payload bytes.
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
    /// MX3 communication commands.
    /// </summary>
    public class MX3Commands
    {
        public const byte TestFunctionCommand = 0xc2;

        public static SerialDataCommand EnterConfigMode() => new SerialDataCommand(0x01);

        public static SerialDataCommand ExitConfigMode() => new SerialDataCommand(0x00);

        public static ReadSwInfoCommand ReadSwInfo() => new ReadSwInfoCommand(0x17);

        public static ReadHwInfoCommand ReadHwInfo() => new ReadHwInfoCommand(0x1B);

        /// <summary>
        /// Has the same byte and no payload, so its content matches what EnterConfigMode builds.
        /// </summary>
        public static SerialDataCommand EnterTestMode() => new SerialDataCommand(0x01);

        public static SerialDataCommand ExitTestMode() => new SerialDataCommand(0x00);

        public static ReadParameterCommand ReadParameter(ParameterBaseControl pbc) => new ReadParameterCommand(0x91, pbc);

        public static WriteParameterCommand WriteParameter(ParameterBaseControl pbc) => new WriteParameterCommand(0x90, pbc);

        /// <summary>
        /// The setting travels as a single cast byte: Factory and its alias Heab give 0, and
        /// EN81_21_Fra gives 5.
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
            // The literal 4 is the SimulateAlarm sub-command byte; it is written as a number
            // rather than taken from TestFunctionSubCommands.
            return new SimulateAlarmCommand(TestFunctionCommand, alarmType, 4, number, callingInterface);
        }

        public static SerialDataCommand ClearActiveAlarm() => new SerialDataCommand(TestFunctionCommand, new byte[] { 3 });

        /// <summary>
        /// Sub-command 0. Its TimeoutOverride of 1500 is set by the initializer after construction.
        /// </summary>
        public static SerialDataCommand MicSpeakerCheck() => new SerialDataCommand(TestFunctionCommand, new byte[] { 0 }
        )
        {
            TimeoutOverride = 1500
        };

        public static SerialDataCommand ReadMainUnitStatus() => new SerialDataCommand(TestFunctionCommand, new byte[] { 1 });

        /// <summary>
        /// The payload is {2, output index, state}, where Convert.ToByte turns true into 1 and
        /// false into 0. For example, PictogramGreen set to active gives {2, 1, 1}.
        /// </summary>
        public static SerialDataCommand MainUnitOutputControl(TestFunctionOutputs testFunctionOutput, bool active) => new SerialDataCommand(TestFunctionCommand, new byte[] { 2, (byte)testFunctionOutput, Convert.ToByte(active) });

        public static DtmfMonitorData ParseDtmfMonitorData(SlProtocolMessage message)
        {
            // When the first byte is 0xC5, Data must have at least four bytes; Data[2] and Data[3]
            // become the result. Any other first byte returns null.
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

        /// <summary>
        /// Each member is one bit of a single byte, so the members combine. For example, 0x05
        /// decodes as AlarmButtonInput | ActiveAlarm, and 0x60 decodes as OutputOne | OutputTwo.
        /// </summary>
        [Flags]
        public enum MainUnitStatusByte
        {
            AlarmButtonInput = 0x01,
            LMSInputOne = 0x02,
            ActiveAlarm = 0x04,
            PictogramYellow = 0x08,
            PictogramGreen = 0x10,
            OutputOne = 0x20,
            OutputTwo = 0x40,
            LMSInputTwo = 0x80
        }

        /// <summary>
        /// The implicit values run from 0 to 3 and are cast directly into the second byte of the
        /// MainUnitOutputControl payload, so reordering the members changes which output is
        /// addressed.
        /// </summary>
        public enum TestFunctionOutputs
        {
            PictogramYellow,
            PictogramGreen,
            Output1,
            Output2
        }

        public enum MicSpeakerCheckResult
        {
            [Display(nameof(LanguageKeys.FAILED))]
            Failed,
            [Display(nameof(LanguageKeys.OK))]
            Ok
        }

        /// <summary>
        /// The values 0 to 4 match the literal first bytes that the builders above use. The
        /// builders do not read this enum.
        /// </summary>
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
