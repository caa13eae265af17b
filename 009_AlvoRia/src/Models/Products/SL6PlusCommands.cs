/*
 * Builds the command objects sent to an SL6 Plus unit and defines the enums used to encode command
 * arguments and decode reply bytes and status bits. Each static method returns a new command
 * object built from a fixed opcode byte, sometimes followed by a sub-command byte and argument
 * bytes, and some set TimeoutOverride. Test-function commands all share the opcode
 * TestFunctionCommand and put their sub-command as the first data byte. The firmware-update group
 * wraps its opcode in a USBProtocolMessage or BootloaderProtocolMessage, or sends a bare opcode
 * for some BLE variants. ReadBusUnitResponse parses the reply to the bus-unit info request. The
 * class holds no state between calls.
 */
using System;
using ValviMex.Localization;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using AlvoRia.Products.Data;
using AlvoRia.Services.ComInterfaces;
using System.Linq;
using System.Text;

namespace AlvoRia.Models.Products
{
  /// <summary>
  /// Only nested types, one constant and static factory methods, so callers never create an
  /// instance to send a command.
  /// </summary>
  public class SL6PlusCommands
  {
    #region -=SERIAL PROTOCOL=-

    /// <summary>
    /// Each value is cast to byte and sent as the output-selector argument of
    /// MainUnitOutputControl.
    /// </summary>
    public enum TestFunctionOutputs
    {
      Relay1 = 0,
      Relay2 = 1,
      EmgBell = 2,
      EmgLight = 3
    }

    /// <summary>
    /// Each value is cast to byte and placed right after TestFunctionCommand. The factories for
    /// FetchNetworkInfo and SelectNetwork do not insert these values themselves; they pass the
    /// caller's data array after the opcode.
    /// </summary>
    public enum TestFunctionSubCommands
    {
      ReadMainUnitStatus = 0x00,
      MainUnitOutputControl = 0x01,
      ClearActiveAlarm = 0x02,
      SimulateAlarm = 0x03,
      TestBattery = 0x04,
      ClearBatteryFail = 0x05,
      BusReInit = 0x06,
      ReadOperatorName = 0x07,
      EmergencyButtonTest = 0x08,
      ReadBusUnitInfo = 0x0A,
      ReadBusUnitStatus = 0x0B,
      MicSpeakerCheck = 0x0C,
      VoiceStationOutputControl = 0x0D,
      VoiceStationComTest = 0x0E,
      FetchNumberOfOperators = 0x1E,
      FetchNetworkInfo = 0x1F,
      SelectNetwork = 0x20
    }

    /// <summary>
    /// SimulateAlarm takes these as a plain Enum, so DtmfMonitor's value of -1 is handed to
    /// SimulateAlarmCommand unchanged. Each value carries a Display text key, and Callback also
    /// carries the CallbackEnum marker attribute.
    /// </summary>
    public enum AlarmSimulationTypes
    {
      [Display("DTMF_MONITOR")]
      DtmfMonitor = -1,
      [Display("EMERGENCY_ALARM_SIMULATION")]
      Emergency = 0,
      [Display("TEST_ALARM")]
      TestAlarm = 1,
      [Display("CALLBACK")]
      [CallbackEnum]
      Callback = 2,
      [Display("MIC_SPEAKER_FAILURE")]
      MicSpeakerFailure = 3,
      [Display("BATTERY_FAILURE")]
      BatteryFail = 4,
      [Display("RECEIPT_ON_VOICE_CALL")]
      ReceiptOnVoiceCall = 5,
      [Display("MAINTENANCE")]
      Maintenance = 6,
      [Display("MAINS_FAILURE")]
      MainsFailure = 7,
      [Display("STUCK_BUTTON")]
      StuckButton = 8
    }

    public enum EmergencyButtonTestResults
    {
      [Display("OK")]
      Ok = 0, // also set command execution OK
      [Display("FAILED_TEST")]
      Failed = 1, // also set command execution OK
      [Display("RELAY_NEEDS_TO_BE_CONFIGURED_FOR_BUTTON_TEST")]
      NotConfigured = 2, // also set command execution OK
      [Display("SYSTEM_BUSY")]
      SystemBusy = 3, // also set command execution OK
      [Display("NO_CAR_UNIT")]
      NoCarUnit = 4, // also set command execution OK
    }

    /// <summary>
    /// Ok is the only value without a Display key.
    /// </summary>
    public enum ReadOperatorNameResults
    {
      Ok = 0,
      [Display("NOT_AVAILABLE")]
      NotAvailable = 1,
      [Display("UNIT_BUSY")]
      UnitBusy = 2
    }

    public enum NetworkSelectMode
    {
      AutoSelectNetwork = 0,
      ManuallySelectNetwork = 1
    }

    public enum NetworkSelectResult
    {
      OK = 0,
      Error = 1
    }

    public enum FetchNetworkOperatorsStatus
    {
      FetchNetworkOperatorsDone = 0,
      FailedToFetchNetworkOperators = 1
    }

    public enum FetchNetworkDataStatus
    {
      NetworkFound = 0,
      FailedToFindNetwork = 1
    }

    /// <summary>
    /// Unknown is 0xFF, outside the 0 to 2 range of the real network types, so declaration order
    /// does not follow numeric order.
    /// </summary>
    public enum ReadNetworkTypeResults
    {
      [Display("UNKNOWN")]
      Unknown = 0xFF,
      [Display("2G")]
      TwoG = 0, // GPRS
      [Display("3G")]
      ThreeG = 1,
      [Display("4G")]
      FourG = 2,
    }

    /// <summary>
    /// Each member is one bit of the first status byte. For example, a byte of 0x28 decodes as
    /// BatteryStatus together with Relay1.
    /// </summary>
    [Flags]
    public enum MainUnitStatusByte1
    {
      Input1 = 0x01,
      Input2 = 0x02,
      InterfaceNetAvailable = 0x04,
      BatteryStatus = 0x08,
      MainsStatus = 0x10,
      Relay1 = 0x20,
      Relay2 = 0x40,
      EmgBell = 0x80
    }

    /// <summary>
    /// Only seven bits are defined here, so bit 0x80 of the second status byte never maps to a
    /// named flag.
    /// </summary>
    [Flags]
    public enum MainUnitStatusByte2
    {
      EmgLight = 0x01,
      AlarmOnGoing = 0x02,
      BatteryTestOnGoing = 0x04,
      PstnInterfaceAvailable = 0x08,
      GsmInterfaceAvailable = 0x10,
      BatteryDetected = 0x20,
      EthernetEnable = 0x40
    }
    public enum VoiceStationTestFunctionOutput
    {
      PictogramYellow = 0,
      PictogramGreen = 1,
      Output1 = 2,
      Output2 = 3,
      EmergencyLight = 4
    }

    /// <summary>
    /// Numbering starts at 1 and the value is cast straight into the argument byte, so BusUnit1
    /// goes out as 0x01 and 0x00 is never produced.
    /// </summary>
    public enum BusUnits
    {
      BusUnit1 = 1,
      BusUnit2 = 2,
      BusUnit3 = 3,
      BusUnit4 = 4,
      BusUnit5 = 5,
      BusUnit6 = 6
    }

    public enum ReadBusUnitStatusx
    {
      [Display("OK")]
      Ok = 0,
      [Display("ERROR")]
      Error = 1,
      [Display("TIMEOUT")]
      Timeout = 2
    }

    public enum BusUnitMicSpeakerCheckResult
    {
      [Display("OK")]
      Ok = 0,
      [Display("FAILED")]
      Failed = 1,
      [Display("ERROR")]
      Error = 2,
      [Display("TIMEOUT")]
      Timeout = 3,
    }

    /// <summary>
    /// NoResponse is -1, which no single reply byte can hold. It has no Display key, unlike the
    /// other three values.
    /// </summary>
    public enum BusUnitComTestResult : int
    {
      NoResponse = -1,
      [Display("OK")]
      Ok = 0,
      [Display("ERROR")]
      Error = 1,
      [Display("TIMEOUT")]
      Timeout = 2,
    }

    /// <summary>
    /// Seven of the eight bits of the voice station's first status byte are named; 0x80 is not.
    /// </summary>
    [Flags]
    public enum VoiceStatusByte1
    {
      EmgInput = 0x01,
      AuxInput = 0x02,
      PictogramYellow = 0x04,
      PictogramGreen = 0x08,
      Output1 = 0x10,
      Output2 = 0x20,
      EmgLight = 0x40
    }

    /// <summary>
    /// Heab is an alias of Factory, so both names share 0x00. Enum.ToString on 0 may return either
    /// name. FactoryDefault casts the chosen value to the setting byte.
    /// </summary>
    public enum FactoryDefaultSetting
    {
      Factory = 0x00,
      Heab = Factory,
      Dordebex = 0x01,
      EN81_21_Swe = 0x02,
      EN81_21_Nor = 0x03,
      EN81_21_Eng = 0x04,
      SpecialDk1 = 0x0A,
      SpecialDk2 = 0x0B,
      SpecialWelvevio = 0x14
    }

    #region Commands for ValviMex Failure Signaling Center
    /// <summary>
    /// EnterConfigMode and EnterTestMode build the same PasswordEntryCommand type and differ only
    /// in opcode, 0xD1 versus 0x02.
    /// </summary>
    public static PasswordEntryCommand EnterConfigMode()
    {
      return new PasswordEntryCommand(0xD1);
    }

    public static SerialDataCommand ExitConfigMode()
    {
      return new SerialDataCommand(0x00);
    }

    public static SerialDataCommand KeepConfigModeAlive()
    {
      return new SerialDataCommand(0xD5);
    }

    public static ReadSwInfoCommand ReadSwInfo()
    {
      return new ReadSwInfoCommand(0x04);
    }

    public static ReadHwInfoCommand ReadHwInfo()
    {
      return new ReadHwInfoCommand(0x1B);
    }

    public static PasswordEntryCommand EnterTestMode()
    {
      return new PasswordEntryCommand(0x02);
    }

    public static SerialDataCommand ExitTestMode()
    {
      return new SerialDataCommand(0x03);
    }

    /// <summary>
    /// ReadParameter (0x91) and WriteParameter (0x90) pass the ParameterBaseControl to the command
    /// class, which builds the payload from it.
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
    /// The setting enum becomes the single argument byte; the third argument is passed as null.
    /// </summary>
    public static FactoryDefaultCommand FactoryDefault(FactoryDefaultSetting setting)
    {
      return new FactoryDefaultCommand(0xD6, (byte)setting, null);
    }

    /// <summary>
    /// Shared opcode for every test-function request below. The sub-command byte that follows it
    /// picks the actual operation.
    /// </summary>
    public const byte TestFunctionCommand = 0xC2;

    public static SerialDataCommand ConnectedIndication()
    {
      return new SerialDataCommand(0xD0);
    }

    public static SerialDataCommand TestFunctionModeLogin()
    {
      return new SerialDataCommand(0xC0);
    }

    public static SerialDataCommand TestFunctionModeLogout()
    {
      return new SerialDataCommand(0xC1);
    }

    /// <summary>
    /// The generic argument names DtmfMonitorDataBody as the reply body type for this poll; the
    /// request itself is the bare opcode 0xC5.
    /// </summary>
    public static SerialDataCommand<DtmfMonitorDataBody> DtmfMonitorDataPollQueue()
    {
      return new SerialDataCommand<DtmfMonitorDataBody>(0xC5);
    }

    /// <summary>
    /// Builds opcode 0xC2 followed by sub-command 0x00 with no further arguments.
    /// </summary>
    public static SerialDataCommand ReadMainUnitStatus()
    {
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.ReadMainUnitStatus);
    }

    /// <summary>
    /// Convert.ToByte(bool) yields 1 or 0. For example, Relay2 with active true gives 0xC2, 0x01,
    /// 0x01, 0x01, and with active false the last byte becomes 0x00.
    /// </summary>
    public static SerialDataCommand MainUnitOutputControl(TestFunctionOutputs testFunctionOutput, bool active)
    {
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.MainUnitOutputControl, (byte)testFunctionOutput, Convert.ToByte(active));
    }

    public static SerialDataCommand ClearActiveAlarm()
    {
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.ClearActiveAlarm);
    }

    /// <summary>
    /// The arguments go to SimulateAlarmCommand in a different order from the other factories:
    /// opcode, alarm type, then the sub-command byte, then the number and calling interface.
    /// </summary>
    public static SimulateAlarmCommand SimulateAlarm(Enum alarmType, string number, SimulateAlarmCommand.CallingInterface callingInterface)
    {
      return new SimulateAlarmCommand(TestFunctionCommand, alarmType, (byte)TestFunctionSubCommands.SimulateAlarm, number, callingInterface);
    }

    public static SerialDataCommand TestBattery()
    {
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.TestBattery);
    }

    public static SerialDataCommand ClearBatteryFail()
    {
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.ClearBatteryFail);
    }

    public static SerialDataCommand BusReInit()
    {
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.BusReInit);
    }

    /// <summary>
    /// These three requests override the default timeout with rising values: 1000 for the operator
    /// name, 6000 for the button test and 60000 for fetching operators.
    /// </summary>
    public static SerialDataCommand ReadOperatorName()
    {
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.ReadOperatorName) { TimeoutOverride = 1000 };
    }

    public static SerialDataCommand EmergencyButtonTest()
    {
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.EmergencyButtonTest) { TimeoutOverride = 6000 };
    }

    public static SerialDataCommand FetchNumberOfOperators()
    {
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.FetchNumberOfOperators) { TimeoutOverride = 60000 };
    }

    /// <summary>
    /// Unlike the fixed sub-command factories, this and SelectNetwork send the caller's bytes after
    /// the opcode. They keep separate timeouts, 60000 here and 10000 for SelectNetwork.
    /// </summary>
    public static SerialDataCommand FetchNetworkInfo(byte[] data)
    {
      return new SerialDataCommand(TestFunctionCommand, data) { TimeoutOverride = 60000 };
    }

    public static SerialDataCommand SelectNetwork(byte[] data)
    {
      return new SerialDataCommand(TestFunctionCommand, data) { TimeoutOverride = 10000 };
    }

    /// <summary>
    /// Read bus unit info
    /// </summary>
    /// <param name="busUnit">Bus unit</param>
    /// <returns>Serial bus unit info</returns>
    public static SerialDataCommand<ReadBusUnitResponse> ReadBusUnitInfo(BusUnits busUnit)
    {
      // This is the only bus-unit request with a typed reply, ReadBusUnitResponse, and it keeps
      // the default timeout, while the four bus-unit requests below set 1500.
      return new SerialDataCommand<ReadBusUnitResponse>(TestFunctionCommand, (byte)TestFunctionSubCommands.ReadBusUnitInfo, (byte)busUnit);
    }

    /// <summary>
    /// Read bus unit status
    /// </summary>
    /// <param name="busUnit">Bus unit</param>
    /// <returns>Serial bus unit info</returns>
    public static SerialDataCommand ReadBusUnitStatus(BusUnits busUnit)
    {
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.ReadBusUnitStatus, (byte)busUnit) { TimeoutOverride = 1500 };
    }

    /// <summary>
    /// Mic/Speaker check on voice station
    /// </summary>
    /// <param name="busUnit">Bus unit</param>
    /// <returns></returns>
    public static SerialDataCommand MicSpeakerCheck(BusUnits busUnit)
    {
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.MicSpeakerCheck, (byte)busUnit) { TimeoutOverride = 1500 };
    }

    /// <summary>
    /// Control voice station output State
    /// </summary>
    /// <param name="busUnit">Bus unit</param>
    /// <param name="output">Output to control</param>
    /// <param name="active">Active state</param>
    /// <returns></returns>
    public static SerialDataCommand VoiceStationOutputControl(BusUnits busUnit, VoiceStationTestFunctionOutput output, bool active)
    {
      // Sends the unit, output and state as three argument bytes. For example, BusUnit2 with
      // Output1 set active gives 0xC2, 0x0D, 0x02, 0x02, 0x01.
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.VoiceStationOutputControl, (byte)busUnit, (byte)output, Convert.ToByte(active)) { TimeoutOverride = 1500 };
    }

    /// <summary>
    /// Command Voice Station Test
    /// </summary>
    /// <param name="busUnit">Bus unit</param>
    /// <returns></returns>
    public static SerialDataCommand BusUnitComTest(BusUnits busUnit)
    {
      // Despite the method name, this sends the VoiceStationComTest sub-command, 0x0E.
      return new SerialDataCommand(TestFunctionCommand, (byte)TestFunctionSubCommands.VoiceStationComTest, (byte)busUnit) { TimeoutOverride = 1500 };
    }

    /// <summary>
    /// AbortSimulatedAlarm and Reset both build a bare 0xC4 command, so the unit receives identical
    /// bytes from either.
    /// </summary>
    public static SerialDataCommand AbortSimulatedAlarm()
    {
      return new SerialDataCommand(0xC4);
    }

    public static SerialDataCommand Reset()
    {
      return new SerialDataCommand(0xC4);
    }
    #endregion

    #region Firmware updates (USB Protocol)
    /// <summary>
    /// Reply to ReadBusUnitInfo. UnitFound stays false and the other properties stay at their
    /// defaults unless a found-unit reply is parsed.
    /// </summary>
    public class ReadBusUnitResponse : SerialDataCommandResponse
    {
      public bool UnitFound { get; set; }
      public Version FirmwareVersion { get; set; }
      public Version HardwareVersion { get; set; }
      public string SerialNumber { get; set; }
      public byte ModelId { get; set; }
      public byte Status { get; set; }

      public ReadBusUnitResponse() : base()
      {
      }
      /// <summary>
      /// A null message leaves every property at its default. The byte at index 4 selects the case:
      /// 0 means a unit was found and its fields are read, 0x01 means no unit, and any other value
      /// throws.
      /// </summary>
      public ReadBusUnitResponse(SlProtocolMessage message)
      {
        if (message == null)
          return;

        if (message.Data.Count < 4)
          throw new Exception("Unexpected message length. Should be either 3 or 14");

        if (message[4] == 0)
        {
          // The byte at index 1 must equal 14 for a found-unit reply; any other length throws
          // before any field is set.
          if (message[1] != 14)
            throw new Exception("Message should have 14 bytes payload");

          UnitFound = true;

          // Versions are built from raw bytes. For example, bytes 2 and 3 at indexes 5 and 6 give
          // firmware version 2.3, and the hardware version takes only a major number from index 8
          // with minor 0.
          FirmwareVersion = new Version(message[5], message[6]);
          ModelId = message[7];
          HardwareVersion = new Version(message[8], 0);
          Status = message[9];
          // Decodes six bytes of message.Data starting at offset 10 as UTF-8. GetString throws
          // ArgumentOutOfRangeException if Data holds fewer than 16 bytes.
          SerialNumber = Encoding.UTF8.GetString(message.Data.ToArray(), 10, 6);
        }
        else if (message.Data[4] == 0x01)
        {
          UnitFound = false;
        }
        else
          throw new Exception($"Unexpected value at index {(byte)0x04}.");
      }
    }

    /// <summary>
    /// Voice-message commands use opcodes 0x98 to 0x9C inside a USBProtocolMessage. The write and
    /// erase variants carry caller data, and the read variants send the opcode alone.
    /// </summary>
    public static SerialDataCommand EraseVoiceMessage(byte[] data)
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x98, data));
    }

    public static SerialDataCommand WriteVoiceMessageInfo(byte[] data)
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x99, data));
    }

    public static SerialDataCommand ReadVoiceMessageInfo()
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x9A));
    }

    public static SerialDataCommand WriteVoiceMessageBlock(byte[] data)
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x9B, data));
    }

    public static SerialDataCommand ReadVoiceMessageBlock()
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x9C));
    }

    /// <summary>
    /// EraseFirmwareCommand (0x02) and EraseFirmwareP2Command (0x07) both extend the timeout to
    /// 10000. The matching block writes use 0x04 and 0x08 and keep the default timeout.
    /// </summary>
    public static SerialDataCommand EraseFirmwareCommand(byte[] data)
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x02, data)) { TimeoutOverride = 10000 };
    }

    public static SerialDataCommand EraseFirmwareP2Command(byte[] data)
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x07, data)) { TimeoutOverride = 10000 };
    }


    public static SerialDataCommand FirmwareBlankCheckCommand(byte[] data)
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x03, data));
    }

    public static SerialDataCommand WriteFirmwareBlockCommand(byte[] data)
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x04, data));
    }

    public static SerialDataCommand WriteFirmwareBlockP2Command(byte[] data)
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x08, data));
    }

    public static SerialDataCommand FirmwareGetHwInfoCommand()
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x1B));
    }

    /// <summary>
    /// The extended hardware-info request uses 0xE3 for both links. The USB form wraps it in a
    /// USBProtocolMessage, while the BLE form below sends the bare byte.
    /// </summary>
    public static SerialDataCommand FirmwareGetHwInfoExtendedUSBCommand()
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0xE3));
    }

    public static SerialDataCommand FirmwareGetHwInfoExtendedBLECommand()
    {
      return new SerialDataCommand((byte)0xE3);
    }

    /// <summary>
    /// Uses opcode 0x04, the same byte as WriteFirmwareBlockCommand, so the two are told apart only
    /// by the caller's data.
    /// </summary>
    public static SerialDataCommand FirmwareGetSwInfoCommand(byte[] data)
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x04, data));
    }

    public static SerialDataCommand FirmwareGetBlInfoUSBCommand()
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x72));
    }

    /// <summary>
    /// Opcode 0x00 here equals ExitUSBConfigMode's opcode, and 0x01 in
    /// FirmwareGetProductInfoUSBCommand equals EnterUSBConfigMode's.
    /// </summary>
    public static SerialDataCommand FirmwareGetBlInfoP2USBCommand()
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x00));
    }

    /// <summary>
    /// The bootloader variants wrap their opcode in a BootloaderProtocolMessage instead of a
    /// USBProtocolMessage.
    /// </summary>
    public static SerialDataCommand FirmwareGetBlInfoCommand()
    {
      return new SerialDataCommand(new BootloaderProtocolMessage((byte)0x00));
    }

    public static SerialDataCommand FirmwareGetBlInfoBLECommand()
    {
      return new SerialDataCommand((byte)0xF2);
    }

    public static SerialDataCommand FirmwareGetProductInfoUSBCommand()
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x01));
    }

    public static SerialDataCommand FirmwareGetProductInfoBLCommand()
    {
      return new SerialDataCommand(new BootloaderProtocolMessage((byte)0x01));
    }

    public static SerialDataCommand FirmwareRebootCommand(byte[] data)
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x06, data)) { TimeoutOverride = 10000 };
    }

    public static SerialDataCommand EnterUSBConfigMode()
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x01));
    }

    public static SerialDataCommand ExitUSBConfigMode()
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x00));
    }

    public static SerialDataCommand EnterBLEBootloaderCommand(byte[] data)
    {
      return new SerialDataCommand((byte)0xF3, data);
    }

    /// <summary>
    /// EraseBLECommand and RebootBLECommand send a one-byte zero payload, new byte[1], with a 10000
    /// timeout.
    /// </summary>
    public static SerialDataCommand EraseBLECommand()
    {
      return new SerialDataCommand(new BootloaderProtocolMessage((byte)0x07, new byte[1])) { TimeoutOverride = 10000 };
    }

    public static SerialDataCommand WriteFirmwareBlockBLECommand(byte[] data)
    {
      return new SerialDataCommand(new BootloaderProtocolMessage((byte)0x08, data)) { TimeoutOverride = 10000 };
    }

    public static SerialDataCommand RebootBLECommand()
    {
      return new SerialDataCommand(new BootloaderProtocolMessage((byte)0x06, new byte[1])) { TimeoutOverride = 10000 };
    }

    /// <summary>
    /// Sends 0x73 with caller data, the same opcode that EnterFirmwareBootloaderCommand uses
    /// without data.
    /// </summary>
    public static SerialDataCommand EnterFirmwareP2BootloaderCommand(byte[] data)
    {
      return new SerialDataCommand(new USBProtocolMessage((byte)0x73, data));
    }

    /// <summary>
    /// Values 0x00 and 0x01 give opcode 0x71. Values 0x02, 0x03 and any other value fall through to
    /// default and give 0x73, so blType 0x05 also yields 0x73.
    /// </summary>
    public static SerialDataCommand EnterFirmwareBootloaderCommand(byte blType)
    {
      switch (blType)
      {
        case 0x00: //USB Protocol bootloader
        case 0x01: //Want to enter USB Protocol bootloader
          return new SerialDataCommand(new USBProtocolMessage((byte)0x71));
        case 0x02: //Protocol 2.0 bootloader
        case 0x03: //Want to enter Protocol 2.0 bootloader
        default:
          return new SerialDataCommand(new USBProtocolMessage((byte)0x73));
      }
    }
    #endregion
    #endregion
  }
}
