/*
 * Creates the serial command objects for another command set. Most factories pass only a command
 * number, while parameter reads and writes also carry the ParameterBaseControl. Two nested
 * response types parse temperature and learned-floor replies from fixed positions in a message's
 * Data.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Configuration;
using System;

namespace AlvoRia.Products
{
    public class IpsCommands
    {
        public static SerialDataCommand KeepAlive() => new SerialDataCommand(0x14);
        public static ReadSwInfoCommand ReadSwInfo() => new ReadSwInfoCommand(0x17);
        public static ReadHwInfoCommand ReadHwInfo() => new ReadHwInfoCommand(0x1B);
        public static SerialDataCommand<GetTemperatureResponse> GetTemperature() => new SerialDataCommand<GetTemperatureResponse>(0x64);
        public static SerialDataCommand HasConnection() => new SerialDataCommand(0x65);
        public static SerialDataCommand<FloorLearnedResponse> FloorLearned() => new SerialDataCommand<FloorLearnedResponse>(0x66);
        public static SerialDataCommand LearnDone() => new SerialDataCommand(0x67);
        public static SerialDataCommand LearnCancel() => new SerialDataCommand(0x68);
        public static SerialDataCommand FactoryDefault() => new SerialDataCommand(0x6A);
        /// <summary>
        /// Parameter writes use command number 144 and reads use 145, each built around the given
        /// ParameterBaseControl.
        /// </summary>
        public static WriteParameterCommand WriteParameter(ParameterBaseControl pbc) => new WriteParameterCommand(144, pbc);
        public static ReadParameterCommand ReadParameter(ParameterBaseControl pbc) => new ReadParameterCommand(145, pbc);
        public static PasswordEntryCommand PasswordVerification() => new PasswordEntryCommand(0xD1);
        public static SerialDataCommand StartLearn() => new SerialDataCommand(0xD6);

        public class GetTemperatureResponse : SerialDataCommandResponse
        {
            public bool IsStable { get; private set; }
            public int Temperature { get; private set; }

            public GetTemperatureResponse() { }

            /// <summary>
            /// Convert.ToBoolean makes IsStable true for any nonzero Data[1] and false for zero.
            /// The private setters fix both values once the object is constructed.
            /// </summary>
            public GetTemperatureResponse(SlProtocolMessage message) : base(message)
            {
                IsStable = Convert.ToBoolean(message.Data[1]);
                Temperature = message.Data[2];
            }
        }

        public class FloorLearnedResponse : SerialDataCommandResponse
        {
            private int FloorNumber { get; set; }

            public FloorLearnedResponse() { }

            /// <summary>
            /// Takes the floor number from Data[2], so Data must hold at least three entries.
            /// </summary>
            public FloorLearnedResponse(SlProtocolMessage message)
            {
                FloorNumber = message.Data[2];
            }
        }
    }
}
