/*
 * Keeps the raw data bytes of a message as an array, which is null when the message is null.
 */
using AlvoRia.ComInterfaces;
using System.Linq;

namespace AlvoRia.Products.Data
{
    public class ParameterDataResponse : SerialDataCommandResponse
    {
        public byte[] Data { get; private set; }

        public ParameterDataResponse() { }
        public ParameterDataResponse(SlProtocolMessage message)
        {
            if (message == null)
                return;

            Data = message.Data.ToArray();
        }

        public override string ToString()
        {
            // Bytes print as decimal numbers, for example {Data: [1,2,255]}.
            return "{Data: [" + string.Join(",", Data) + "]}";
        }
    }
}
