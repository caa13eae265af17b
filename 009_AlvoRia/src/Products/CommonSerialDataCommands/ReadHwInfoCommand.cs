/*
 * Command for a given command byte whose reply is parsed as an HwInfoResponse.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Products.Data;

namespace AlvoRia.Products.CommonSerialDataCommands
{
    public class ReadHwInfoCommand : SerialDataCommand<HwInfoResponse>
    {
        public ReadHwInfoCommand(byte commandByte) : base(commandByte) { }
    }
}
