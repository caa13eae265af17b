/*
 * Builds the serial request commands for an FD1600 unit and parses its replies. Static factory
 * methods wrap a command byte and optional data bytes in a SerialDataCommand or one of its shared
 * subclasses. Nested response classes read fixed positions of the reply's Data array. The typed
 * commands override CommandByte and Parse, so the generic base can turn a reply into the matching
 * response object. Config mode and learn mode each have an enter method that returns a password
 * entry command, and the two modes share the same keep-alive frame (212) and exit frame (0).
 */
using ValviMex.Localization;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceConfigurationBackup;

namespace AlvoRia.Products
{
    public class FD1600Commands
    {
        /// <summary>
        /// Sent as the second data byte of LearnSetMode, so Start goes out as {0x02, 0x01}.
        /// </summary>
        public enum LearnModes
        {
            Stop = 0,
            Start = 1,
            Cancel = 2
        }

        /// <summary>
        /// Read from Data[3] of a learn reply, and sent back as the second data byte of LearnAck.
        /// </summary>
        public enum LearnAnswerOptions
        {
            Nak = 0,
            Ack = 1,
            Wait = 2,
            NotAccepted = 3,
            Timeout = 4,
            Error = 5,
            Reserved = 255,
        }

        /// <summary>
        /// Answer (1) and Command (2) equal the first data bytes that LearnAck and LearnSetMode put
        /// before their value on the shared 0xD2 command.
        /// </summary>
        public enum LearnModeAction
        {
            Reserved0 = 0,
            Answer = 1,
            Command = 2,
            FloorLearnt = 3
        }

        public class FD1600GenericResponse : SerialDataCommandResponse
        {
            /// <summary>
            /// Result keeps its default of 0, which is Ok, when no reply message is parsed.
            /// </summary>
            public FD1600GenericResponse() : base()
            {

            }

            /// <summary>
            /// Data[2] is cast to the enum without a range check, so a byte other than 0 or 1
            /// yields an unnamed ResultStates value.
            /// </summary>
            public FD1600GenericResponse(SlProtocolMessage message)
            {
                this.Result = (ResultStates) message.Data[2];
            }

            public ResultStates Result { get; set; }

            public enum ResultStates
            {
                Ok = 0,
                Error = 1
            }
        }

        public static PasswordEntryCommand PasswordCheck()
        {
            return new PasswordEntryCommand((byte) 143);
        }

        public static PasswordEntryCommand EnterConfigMode()
        {
            return new PasswordEntryCommand((byte) 211);
        }

        public static SerialDataCommand ExitConfigMode()
        {
            // Produces the same frame as ExitLearnMode, so either call leaves the mode in the same
            // way.
            return new SerialDataCommand(0);
        }

        public static SerialDataCommand KeepConfigModeAlive()
        {
            // Uses the same command byte as LearnModeKeepAlive.
            return new SerialDataCommand((byte) 212);
        }

        public static ReadParameterCommand ReadParameter(ParameterBaseControl pbc)
        {
            return new ReadParameterCommand((byte) 145, pbc);
        }

        public static WriteParameterCommand WriteParameter(ParameterBaseControl pbc)
        {
            return new WriteParameterCommand((byte) 144, pbc);
        }

        public static ReadSwInfoCommand ReadSwInfo()
        {
            return new ReadSwInfoCommand((byte) 4);
        }

        public static ReadHwInfoCommand ReadHwInfo()
        {
            return new ReadHwInfoCommand((byte) 27);
        }

        /// <summary>
        /// Reuses ReadSwInfoCommand with its own command byte, so the reply is parsed as software
        /// info.
        /// </summary>
        public static ReadSwInfoCommand ReadSoundIndexVersion()
        {
            return new ReadSwInfoCommand((byte) 50);
        }

        public static SerialDataCommand IdentifySelf(bool enable)
        {
            // Convert.ToByte maps true to 1 and false to 0, so enabling sends {0x01, 0x00} and
            // disabling sends {0x00, 0x00}.
            return new SerialDataCommand((byte) 59, new byte[] {System.Convert.ToByte(enable), 0x0});
        }

        public class ReadOwnIdCodeResponse : SerialDataCommandResponse
        {
            public byte IdCode { get; private set; }

            public ReadOwnIdCodeResponse() : base()
            {
                // 0xFF marks a response that was not built from a reply.
                this.IdCode = 0xFF;
            }

            public ReadOwnIdCodeResponse(SlProtocolMessage message)
            {
                this.IdCode = message.Data[2];
            }
        }

        public class ReadOwnIdCodeCommand : SerialDataCommand<ReadOwnIdCodeResponse>
        {
            protected override byte CommandByte
            {
                get { return 0x3A; }
            }

            protected override ReadOwnIdCodeResponse Parse(SlProtocolMessage message)
            {
                return new ReadOwnIdCodeResponse(message);
            }
        }

        public class CheckCanUnitAvailableResponse : SerialDataCommandResponse
        {
            public bool Available { get; set; }
        }

        public class CheckCanUnitAvailableCommand : SerialDataCommand<CheckCanUnitAvailableResponse>
        {
            public CheckCanUnitAvailableCommand(byte unit)
            {
                // The request is built in the constructor, with the unit number as the first data
                // byte and a zero pad byte.
                this.RequestMessage = new SlProtocolMessage(CommandByte, new byte[]{unit, 0x00});
            }
            protected override byte CommandByte
            {
                get { return 0xB0; }
            }

            protected override CheckCanUnitAvailableResponse Parse(SlProtocolMessage message)
            {
                var response = new CheckCanUnitAvailableResponse();
                // Any nonzero Data[1] counts as available.
                response.Available = System.Convert.ToBoolean(message.Data[1]);
                return response;
            }
        }


        public class CheckCanUnitsAvailableResponse : SerialDataCommandResponse
        {
            private bool[] _unitsAvailable;
            public bool[] UnitsAvailable
            {
                get
                {
                    // Allocated lazily at 128 entries, which matches the 16 bytes times 8 bits
                    // that Parse fills.
                    _unitsAvailable = _unitsAvailable ?? new bool[128];
                    return _unitsAvailable;
                }
                set { _unitsAvailable = value; }
            }
        }

        public class CheckCanUnitsAvailableCommand : SerialDataCommand<CheckCanUnitsAvailableResponse>
        {
            public CheckCanUnitsAvailableCommand()
            {
                // Same 0xB0 command as the single-unit check, but with the fixed first byte 0x7D,
                // and the reply is read as a bitmap.
                this.RequestMessage = new SlProtocolMessage(CommandByte, new byte[]{0x7D, 0x00});
            }
            protected override byte CommandByte
            {
                get { return 0xB0; }
            }

            protected override CheckCanUnitsAvailableResponse Parse(SlProtocolMessage message)
            {
                CheckCanUnitsAvailableResponse response = new CheckCanUnitsAvailableResponse();
                int counter = 0;
                // Data[1] through Data[16] are read with the highest bit first. For example,
                // Data[1] = 0xA0 sets indices 0 and 2, and bit 7 of Data[2] maps to index 8.
                for(int i = 1; i < 17; i++)
                {
                    for(int j = 7; j >= 0; j--)
                        response.UnitsAvailable[counter++] = System.Convert.ToBoolean((message.Data[i] >> j) & 1);
                }
                return response;

            }

        }

        public enum SystemCommands
        {
            NoAction = 0x00,
            Identification = 0x01,
            Reserved = 0x02,
            FactoryDefault = 0x03,
            Reset = 0x80,
            Reboot = 0xFF,
        }

        public static SerialDataCommand<FD1600GenericResponse> SystemCommand(SystemCommands command, byte data, byte unitId)
        {
            // Data is {command, data, unitId}; for example, Reset for unit 3 with data 0 sends
            // {0x80, 0x00, 0x03}.
            return new SerialDataCommand<FD1600GenericResponse>(0xD0, new byte[] {(byte)command, data, unitId});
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
            // The layout is {triggerCode, triggerAction, triggerData...}. GenericSound, Active,
            // {5} gives {0x09, 0x01, 0x05}, and an empty triggerData gives just the two header
            // bytes. List.AddRange throws ArgumentNullException when triggerData is null.
            var request = new System.Collections.Generic.List<byte>();
            request.Add((byte) triggerCode);
            request.Add((byte) triggerAction);
            request.AddRange(triggerData);

            return new SerialDataCommand<FD1600GenericResponse>(0xD5, request.ToArray());
        }

        public class LearnSetModeResponse : SerialDataCommandResponse
        {
            public LearnSetModeResponse(): base()
            {

            }

            public LearnSetModeResponse(SlProtocolMessage message)
            {
                // The result sits at Data[3], one position later than in FD1600GenericResponse.
                this.Result = (LearnAnswerOptions) message.Data[3];
            }

            public LearnAnswerOptions Result { get; private set; }
        }

        public static SerialDataCommand<LearnSetModeResponse> LearnSetMode(LearnModes mode)
        {
            return new SerialDataCommand<LearnSetModeResponse>(0xD2, new byte[] {0x02, (byte) mode});
        }

        public static SerialDataCommand LearnAck(LearnAnswerOptions option)
        {
            // Shares 0xD2 with LearnSetMode, but with first byte 0x01, so Ack sends {0x01, 0x01}.
            return new SerialDataCommand<LearnSetModeResponse>(0xD2, new byte[] {0x01, (byte) option});
        }

        public static PasswordEntryCommand EnterLearnMode()
                {
            return new PasswordEntryCommand(0xD6);
        }

        public static SerialDataCommand LearnModeKeepAlive()
        {
            return new SerialDataCommand((byte) 212);
        }

        public static SerialDataCommand ExitLearnMode()
        {
            return new SerialDataCommand(0);
        }
    }
}
