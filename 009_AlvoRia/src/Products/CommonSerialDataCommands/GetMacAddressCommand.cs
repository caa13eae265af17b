/*
 * Command whose reply is parsed as a MacAddressResponse; it adds nothing else.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Products.Data;

namespace AlvoRia.Products.CommonSerialDataCommands
{
    public class GetMacAddressCommand : SerialDataCommand<MacAddressResponse>
    {
    }
}
