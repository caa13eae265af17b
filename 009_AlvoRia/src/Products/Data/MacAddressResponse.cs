/*
 * Copies six MAC bytes from data index 2 onward, so the data needs at least 8 bytes; a null
 * message leaves MacAddress null.
 */
using System;
using AlvoRia.ComInterfaces;

namespace AlvoRia.Products.Data
{
    public class MacAddressResponse : SerialDataCommandResponse
    {
        public byte[] MacAddress { get; private set; }

        public MacAddressResponse() { }
        public MacAddressResponse(SlProtocolMessage message)
        {
            if (message == null)
                return;

            MacAddress = new byte[6];
            Array.Copy(message.Data.ToArray(), 2, MacAddress, 0, 6);
        }
    }
}
