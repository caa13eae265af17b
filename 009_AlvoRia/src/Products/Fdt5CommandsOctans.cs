/*
 * Builds request objects for a device's serial command set. Each static factory pairs a fixed
 * command number with a payload built from its arguments, and the nested enums supply the byte
 * values in those payloads. The nested response classes decode replies by reading fixed positions
 * of a protocol message's Data. The factories hold no state, so they can be called in any order,
 * and each call returns a new command object.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using System.Collections.Generic;

namespace AlvoRia.Products
{
    public class FDT5CommandsOctans
    {
        public const byte SoftwareUpdateCommand = 13;

        public static ReadHwInfoCommand ReadHwType() => new ReadHwInfoCommand(11);
        /// <summary>
        /// The payload is placement then type, each cast to one byte. For example, USB with
        /// Application | Parameters gives {0x02, 0x03}.
        /// </summary>
        public static SerialDataCommand<SoftwareUpdateResponse> SoftwareUpdate(SoftwareUpdatePlacement placement, SoftwareUpdateType type) => new SerialDataCommand<SoftwareUpdateResponse>(SoftwareUpdateCommand, new[] { (byte)placement, (byte)type });
        public static SerialDataCommand UpdatePasswordTimer() => new SerialDataCommand(15);
        public static ReadHwInfoCommand ReadHwVersion() => new ReadHwInfoCommand(27);
        /// <summary>
        /// The payload is a zero byte followed by the option, so Reset(HardReset) sends {0x00,
        /// 0x02}. SetOperationMode below uses the same two-byte layout.
        /// </summary>
        public static SerialDataCommand Reset(ResetOptions resetOption) => new SerialDataCommand(28, new[] { (byte)0x00, (byte)resetOption });
        public static SerialDataCommand SetOperationMode(OperationModes operationMode) => new SerialDataCommand(31, new[] { (byte)0x00, (byte)operationMode });
        public static SerialDataCommand DemoRecorder(RecorderModes recorderMode, RecorderOptions recorderOption) => new SerialDataCommand(32, new[] { (byte)recorderMode, (byte)recorderOption });
        public static ReadSwInfoCommand ReadSoundIndexVersion() => new ReadSwInfoCommand(50);
        public static SerialDataCommand IdentifySelf() => new SerialDataCommand(59);
        public static ReadSwInfoCommand ReadExtendedSoftwareVersion() => new ReadSwInfoCommand(128);
        public static SerialDataCommand FactoryDefault() => new SerialDataCommand(64);
        public static PasswordEntryCommand PasswordCheck() => new PasswordEntryCommand(143);
        public static WriteParameterCommand WriteParameter(ParameterBaseControl pbc) => new WriteParameterCommand(144, pbc);

        /// <summary>
        /// The extended write and read requests are built through static factory methods on the
        /// command classes instead of their constructors, with their own command numbers.
        /// </summary>
        public static WriteParameterCommand WriteExetendedParameter(ParameterBaseControl pbc) => WriteParameterCommand.CreateExtendedWriteParameterCommand(146, pbc);

        public static ReadParameterCommand ReadParameter(ParameterBaseControl pbc) => new ReadParameterCommand(145, pbc);

        public static ReadParameterCommand ReadExtendedParameter(ParameterBaseControl pbc) => ReadParameterCommand.CreateExtendedReadParameterCommand(147, pbc);

        public static SerialDataCommand<ReadUnitStatusResponse> ReadUnitStatus() => new SerialDataCommand<ReadUnitStatusResponse>(0xA0);
        /// <summary>
        /// The payload is the trigger code, the action, then triggerData unchanged. GenericSound
        /// with Active and {5} gives {9, 1, 5}. An empty triggerData leaves only the two leading
        /// bytes, and a null one makes List.AddRange throw ArgumentNullException.
        /// </summary>
        public static SerialDataCommand<FD1600GenericResponse> SystemTrigger(TriggerCodes triggerCode, TriggerActions triggerAction, byte[] triggerData)
        {
            var dataCollection = new List<byte>();
            dataCollection.Add((byte)triggerCode);
            dataCollection.Add((byte)triggerAction);
            dataCollection.AddRange(triggerData);
            return new SerialDataCommand<FD1600GenericResponse>(213, dataCollection.ToArray());
        }

        /// <summary>
        /// Holds the reply to SystemTrigger. The parameterless constructor leaves Result at its
        /// default, Ok, because Ok has the value 0.
        /// </summary>
        public class FD1600GenericResponse : SerialDataCommandResponse
        {
            public enum ResultStates
            {
                Ok,
                Error
            }

            public ResultStates Result { get; set; }

            public FD1600GenericResponse()
            {

            }

            public FD1600GenericResponse(SlProtocolMessage message)
            {
                // Data must hold at least three entries. A value other than 0 or 1 still casts,
                // but it matches neither named state.
                Result = (ResultStates)message.Data[2];
            }
        }

        public class SoftwareUpdateResponse : SerialDataCommandResponse
        {
            public enum States
            {
                SuccessFinished = 0x00,
                Started = 0x01,
                Error = 0x02,
                Busy = 0x03,
                NotFound = 0x04
            }

            public States State { get; set; }
            public int Progress { get; set; }

            public SoftwareUpdateResponse() { }
            /// <summary>
            /// State comes from Data[1] and Progress from Data[2], so Data[1] = 0x01 with Data[2] =
            /// 40 reads as Started at progress 40.
            /// </summary>
            public SoftwareUpdateResponse(SlProtocolMessage message) : base(message)
            {
                State = (States)message.Data[1];
                Progress = message.Data[2];
            }
        }

        public class ReadUnitStatusResponse : SerialDataCommandResponse
        {
            public int Temperature { get; set; }
            public int LightIntensity { get; set; }

            public ReadUnitStatusResponse()
            {
            }

            public ReadUnitStatusResponse(SlProtocolMessage message) : base(message)
            {
                // Both values are single Data entries at positions 2 and 3, so Data needs at least
                // four entries.
                Temperature = message.Data[2];
                LightIntensity = message.Data[3];
            }
        }

        public enum TriggerCodes
        {
            GenericSound = 9
        }
        public enum TriggerActions
        {
            Inactive = 0x00,
            Active = 0x01,
            Forever = 0x02,
            Cancel = 0x03
        }

        [System.Flags]
        public enum SoftwareUpdateType
        {
            Application = 0x01,
            Parameters = 0x02,
            DemoBin = 0x04,
            Resources = 0x08,
            /// <summary>
            /// All is the OR of the four content flags: 0x01 | 0x02 | 0x04 | 0x08 = 0x0F. The copy
            /// flags lie outside it, so All | CopyParameters gives 0x2F.
            /// </summary>
            All = 0x0F,
            CopyParameters = 0x20,
            CopyDemoBin = 0x40
        }

        public enum SoftwareUpdatePlacement
        {
            SDCard = 0x01,
            USB = 0x02
        }


        public enum ResetOptions
        {
            SoftReset = 0x01,
            HardReset = 0x02,
            CompleteReboot = 0x03
        }

        public enum OperationModes
        {
            CiA417 = 0x01,
            IPS = 0x02,
            IPSFD1600Emulation = 0x03
        }

        public enum RecorderModes
        {
            StopAll = 0x00,
            StartRecording = 0x02,
            PlayRecordedFileOnce = 0x03,
            PlayRecordedFileForever = 0x04
        }

        [System.Flags]
        public enum RecorderOptions
        {
            /// <summary>
            /// None is the empty flag set, so passing it to DemoRecorder sends a zero option byte.
            /// </summary>
            None = 0x00,
            ChangeDisplayBackgroundAutomatically = 0x01
        }
    }
}
