/*
 * Builds the serial commands for one device family; every call returns a new command object made
 * of a command byte and an optional payload. Test-function requests all use TestFunctionCommand,
 * with a first payload byte from 0 to 6 that matches TestFunctionSubCommands, adding battery test
 * (5) and clearing a battery failure (6). Replies are decoded with ParseDtmfMonitorData and the
 * two flag enums. The remaining enums supply values that are cast into payload bytes or passed to
 * SimulateAlarm.
 */
using System;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using AlvoRia.Utils;

namespace AlvoRia.Products
{
    public class S3000Commands
    {
        public const byte TestFunctionCommand = 0xc2;

        /// <summary>
        /// Sub-command 1; the reply bits are named by MainUnitStatusByte1 and MainUnitStatusByte2.
        /// </summary>
        public static SerialDataCommand ReadMainUnitStatus() => new SerialDataCommand(TestFunctionCommand, new byte[] { 1 });

        /// <summary>
        /// The payload is {2, output, state}, where Convert.ToByte maps true to 1 and false to 0.
        /// For example, EmgLight turned off gives {2, 5, 0}.
        /// </summary>
        public static SerialDataCommand MainUnitOutputControl(TestFunctionOutputs testFunctionOutput, bool active) => new SerialDataCommand(TestFunctionCommand, new byte[] { 2, (byte)testFunctionOutput, Convert.ToByte(active) });

        public static SerialDataCommand EnterConfigMode() => new SerialDataCommand(0x01);

        public static SerialDataCommand ExitConfigMode() => new SerialDataCommand(0x00);

        public static ReadParameterCommand ReadParameter(ParameterBaseControl pbc) => new ReadParameterCommand(0x91, pbc);

        public static WriteParameterCommand WriteParameter(ParameterBaseControl pbc) => new WriteParameterCommand(0x90, pbc);

        public static ReadSwInfoCommand ReadSwInfo() => new ReadSwInfoCommand(0x17);

        public static ReadHwInfoCommand ReadHwInfo() => new ReadHwInfoCommand(0x1B);

        /// <summary>
        /// Passes 1000 as a third constructor argument instead of setting TimeoutOverride the way
        /// the other FactoryDefault builders do. The setting is cast to a byte, so SpecialWelvevio
        /// sends 20.
        /// </summary>
        public static FactoryDefaultCommand FactoryDefault(FactoryDefaultSetting setting) => new FactoryDefaultCommand(0x30, (byte)setting, 1000);

        public static SerialDataCommand TestFunctionModeLogin() => new SerialDataCommand(0xc0);

        public static SerialDataCommand TestFunctionModeLogout() => new SerialDataCommand(0xc1);

        public static SerialDataCommand AbortSimulatedAlarm() => new SerialDataCommand(0xc6);

        public static SimulateAlarmCommand SimulateAlarm(Enum alarmType, string number, SimulateAlarmCommand.CallingInterface callingInterface)
        {
            // The literal 4 is the SimulateAlarm sub-command value.
            return new SimulateAlarmCommand(TestFunctionCommand, alarmType, 4, number, callingInterface);
        }

        public static SerialDataCommand ClearActiveAlarm() => new SerialDataCommand(TestFunctionCommand, new byte[] { 3 });

        /// <summary>
        /// Sub-command 0, with TimeoutOverride set to 1500 after construction.
        /// </summary>
        public static SerialDataCommand MicSpeakerCheck() => new SerialDataCommand(TestFunctionCommand, new byte[] { 0 }
        )
        {
            TimeoutOverride = 1500
        };

        /// <summary>
        /// Sub-commands 5 and 6 exist only in this class, and TestFunctionSubCommands lists them as
        /// TestBattery and ClearBatteryFail.
        /// </summary>
        public static SerialDataCommand TestBattery() => new SerialDataCommand(TestFunctionCommand, new byte[] { 5 });

        public static SerialDataCommand ClearBatteryFail() => new SerialDataCommand(TestFunctionCommand, new byte[] { 6 });

        public static DtmfMonitorData ParseDtmfMonitorData(SlProtocolMessage message)
        {
            // When the first byte is 0xC5, Data must hold at least four bytes and Data[1] is
            // skipped. Any other first byte returns null, so callers must handle null.
            if (message.Data[0] == 0xC5)
            {
                return new DtmfMonitorData(message.Data[2], message.Data[3]);
            }

            return null;
        }

        /// <summary>
        /// Numbering has gaps: SpecialDk2 is 11 and SpecialWelvevio 20, all still within the single
        /// data byte. There is no EN81_21_Fra here.
        /// </summary>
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
            SpecialDk1 = 10,
            SpecialDk2,
            SpecialWelvevio = 20
        }

        /// <summary>
        /// The order differs from the MX command classes: here MicSpeakerFailure is 3, BatteryFail
        /// is 4, MainsFailure is 7 and StuckButton is 8. A value taken from one class therefore
        /// does not match the same name in another.
        /// </summary>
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
            [Display(nameof(LanguageKeys.MIC_SPEAKER_FAILURE))]
            MicSpeakerFailure,
            [Display(nameof(LanguageKeys.BATTERY_FAILURE))]
            BatteryFail,
            [Display(nameof(LanguageKeys.RECEIPT_ON_VOICE_CALL))]
            ReceiptOnVoiceCall,
            [Display(nameof(LanguageKeys.MAINTENANCE))]
            Maintenance,
            [Display(nameof(LanguageKeys.MAINS_FAILURE))]
            MainsFailure,
            [Display(nameof(LanguageKeys.STUCK_BUTTON))]
            StuckButton
        }

        /// <summary>
        /// The members are listed out of bit order (0x10 comes before 0x08), but each still owns
        /// one bit. For example, 0xC1 decodes as EmgInput | PictogramYellow | PictogramGreen.
        /// </summary>
        [Flags]
        public enum MainUnitStatusByte1
        {
            EmgInput = 0x01,
            Input1 = 0x02,
            Input2 = 0x04,
            BatteryStatus = 0x10,
            InterfaceNetAvailable = 0x08,
            MainsStatus = 0x20,
            PictogramYellow = 0x40,
            PictogramGreen = 0x80
        }

        /// <summary>
        /// Only bits 0x01 to 0x10 have names, so the higher bits have no member. For example, 0x11
        /// decodes as Relay1 | ActiveAlarm.
        /// </summary>
        [Flags]
        public enum MainUnitStatusByte2
        {
            Relay1 = 0x01,
            Relay2 = 0x02,
            EmgBell = 0x04,
            EmgLight = 0x08,
            ActiveAlarm = 0x10
        }

        /// <summary>
        /// The values 0 to 5 are cast straight into the second byte of the output-control payload,
        /// so reordering the members changes which output a value switches.
        /// </summary>
        public enum TestFunctionOutputs
        {
            PictogramYellow,
            PictogramGreen,
            Relay1,
            Relay2,
            EmgBell,
            EmgLight
        }

        public enum MicSpeakerCheckResult
        {
            [Display(nameof(LanguageKeys.FAILED))]
            Failed,
            [Display(nameof(LanguageKeys.OK))]
            Ok
        }

        /// <summary>
        /// The values 0 to 6 match the literal sub-command bytes above, but the builders use the
        /// literals rather than this enum.
        /// </summary>
        public enum TestFunctionSubCommands
        {
            MicSpeakerCheck,
            ReadStatus,
            OutputControl,
            ClearActiveAlarm,
            SimulateAlarm,
            TestBattery,
            ClearBatteryFail
        }
    }
}
