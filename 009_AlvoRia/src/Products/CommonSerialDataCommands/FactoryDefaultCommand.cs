/*
 * Command whose reply is read as a PasswordEntryResponse; the three-argument constructor builds
 * the request from the command byte and one parameter byte and stores the optional timeout
 * override.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Products.Data;

namespace AlvoRia.Products.CommonSerialDataCommands
{
    public class FactoryDefaultCommand : SerialDataCommand<PasswordEntryResponse>
    {
        private byte _param;
        public FactoryDefaultCommand(byte commandByte) : base(commandByte) { }
        public FactoryDefaultCommand(byte commandByte, byte param,int? timeoutOverride=null) : base(commandByte)
        {
            _param = param;
            TimeoutOverride = timeoutOverride;
            RequestMessage = new SlProtocolMessage(CommandByte, new [] {param});
        }
    }
}
