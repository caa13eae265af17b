/*
 * Builds the serial request commands for an FDT5 unit and parses its replies. Each static method
 * pairs a command byte with data bytes at fixed positions. Commands that return data use a typed
 * SerialDataCommand, whose response class reads the reply's Data array by index. The software
 * update command takes a storage placement and a flag set of content types, and reports its state
 * and progress in each reply. FD1600GenericResponse and SystemTrigger here repeat the
 * FD1600Commands versions, including the same 0xD5 request layout.
 */
using ValviMex.Localization;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceConfigurationBackup;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;

namespace AlvoRia.Products
{
    public class FDT5Commands
    {
        public enum SoftwareUpdatePlacement
        {
            SDCard = 0x01,
            USB = 0x02
        }

        /// <summary>
        /// Flags combine with the | operator into a single byte. All (0x0F) covers the four basic
        /// parts, while CopyParameters and CopyDemoBin lie outside it and must be added on their
        /// own; for example, Application | Resources sends 0x09.
        /// </summary>
        [System.Flags]
        public enum SoftwareUpdateType
        {
            Application = 0x01,
            Parameters = 0x02,
            DemoBin = 0x04,
            Resources = 0x08,
            All = 0x0F,
            CopyParameters = 0x20,
            CopyDemoBin = 0x40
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

            public SoftwareUpdateResponse() : base()
            {

            }

            public SoftwareUpdateResponse(SlProtocolMessage message) : base(message)
            {
                // State comes from Data[1] and Progress from Data[2], so Progress is a raw byte in
                // the range 0 to 255.
                this.State = (States) message.Data[1];
                this.Progress = message.Data[2];
            }
        }

        public const byte SoftwareUpdateCommand = 0x0D;

        public static SerialDataCommand<SoftwareUpdateResponse> SoftwareUpdate(SoftwareUpdatePlacement placement, SoftwareUpdateType type)
        {
            // Data is {placement, type}; for example, USB with All sends {0x02, 0x0F}.
            return new SerialDataCommand<SoftwareUpdateResponse>(SoftwareUpdateCommand, new byte[] { (byte)placement, (byte)type });
        }

        public static SerialDataCommand UpdatePasswordTimer()
        {
            return new SerialDataCommand((byte)0x0F);
        }

        public static ReadHwInfoCommand ReadHwType()
        {
            return new ReadHwInfoCommand((byte)0x0B);
        }

        public static ReadHwInfoCommand ReadHwVersion()
        {
            return new ReadHwInfoCommand((byte)0x1B);
        }

        public enum ResetOptions
        {
            SoftReset = 0x01,
            HardReset = 0x02,
            CompleteReboot = 0x03
        }

        public static SerialDataCommand Reset(ResetOptions resetOption)
        {
            // The option goes in the second data byte after a zero byte, so HardReset sends {0x00,
            // 0x02}.
            return new SerialDataCommand(0x1C, new[] { (byte)0x00, (byte)resetOption });
        }

        public enum OperationModes
        {
            CiA417 = 0x01,
            IPS = 0x02,
            IPSFD1600Emulation = 0x03
        }

        public static SerialDataCommand SetOperationMode(OperationModes operationMode)
        {
            // Uses the same {0x00, value} layout as Reset, so IPS sends {0x00, 0x02}.
            return new SerialDataCommand(0x1F, new[] { (byte)0x00, (byte)operationMode });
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
            None = 0x00,
            ChangeDisplayBackgroundAutomatically = 0x01
        }

        public static SerialDataCommand DemoRecorder(RecorderModes recorderMode, RecorderOptions recorderOption)
        {
            // StartRecording with ChangeDisplayBackgroundAutomatically sends {0x02, 0x01}, and
            // StopAll with None sends {0x00, 0x00}.
            return new SerialDataCommand(0x20, new[] { (byte)recorderMode, (byte)recorderOption });
        }

        public static ReadSwInfoCommand ReadSoundIndexVersion()
        {
            return new ReadSwInfoCommand((byte)0x32);
        }

        public static SerialDataCommand IdentifySelf()
        {
            return new SerialDataCommand((byte)0x3B);
        }

        public static ReadSwInfoCommand ReadExtendedSoftwareVersion()
        {
            return new ReadSwInfoCommand((byte)0x80);
        }

        public static SerialDataCommand FactoryDefault()
        {
            return new SerialDataCommand(0x40);
        }

        public static PasswordEntryCommand PasswordCheck()
        {
            return new PasswordEntryCommand((byte)0x8F);
        }

        public static WriteParameterCommand WriteParameter(ParameterBaseControl pbc)
        {
            return new WriteParameterCommand((byte)0x90, pbc);
        }

        public static ReadParameterCommand ReadParameter(ParameterBaseControl pbc)
        {
            return new ReadParameterCommand((byte)0x91, pbc);
        }

        public static WriteParameterCommand WriteExetendedParameter(ParameterBaseControl pbc)
        {
            // The extended read and write commands go through factory methods on the shared
            // command classes, while the basic 0x90 and 0x91 forms call the constructors directly.
            return WriteParameterCommand.CreateExtendedWriteParameterCommand(0x92, pbc);
        }

        public static ReadParameterCommand ReadExtendedParameter(ParameterBaseControl pbc)
        {
            return ReadParameterCommand.CreateExtendedReadParameterCommand(0x93, pbc);
        }

        public class FD1600GenericResponse : SerialDataCommandResponse
        {
            public FD1600GenericResponse() : base()
            {

            }

            public FD1600GenericResponse(SlProtocolMessage message)
            {
                // Data[2] is cast without a range check, so values other than 0 and 1 give unnamed
                // enum values.
                this.Result = (ResultStates)message.Data[2];
            }

            public ResultStates Result { get; set; }

            public enum ResultStates
            {
                Ok = 0,
                Error = 1
            }
        }

        public class ReadUnitStatusResponse : SerialDataCommandResponse
        {
            public ReadUnitStatusResponse() : base()
            {

            }

            public ReadUnitStatusResponse(SlProtocolMessage message) : base(message)
            {
                // Both bytes are widened to int unchanged, so each property holds 0 to 255 as
                // received.
                this.Temperature = message.Data[2];
                this.LightIntensity = message.Data[3];
            }

            //negative temps are actually stored as signed bytes i.e. - 2 becomes 254
            public int Temperature { get; set; }

            public int LightIntensity { get; set; }
        }

        public static SerialDataCommand<ReadUnitStatusResponse> ReadUnitStatus()
        {
            // The request carries only the command byte and no data bytes.
            return new SerialDataCommand<ReadUnitStatusResponse>(0xA0);
        }

        public enum TriggerCodes
        {
            GenericSound = 0x09
        }

        public enum TriggerActions
        {
            Inactive = 0x00,
            Active = 0x01,
            Forever = 0x02,
            Cancel = 0x03
        }

        public static SerialDataCommand<FD1600GenericResponse> SystemTrigger(TriggerCodes triggerCode,
            TriggerActions triggerAction, byte[] triggerData)
        {
            // Builds {triggerCode, triggerAction, triggerData...}; GenericSound, Cancel, {} gives
            // {0x09, 0x03}. A null triggerData makes AddRange throw.
            var request = new System.Collections.Generic.List<byte>();
            request.Add((byte)triggerCode);
            request.Add((byte)triggerAction);
            request.AddRange(triggerData);

            return new SerialDataCommand<FD1600GenericResponse>(0xD5, request.ToArray());
        }

    }
}
