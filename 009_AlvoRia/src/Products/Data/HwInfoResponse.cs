/*
 * Reads a product id and a hardware version from data bytes 1 and 2; a null message leaves both at
 * 0.
 */
using AlvoRia.ComInterfaces;

namespace AlvoRia.Products.Data
{
    public class HwInfoResponse : SerialDataCommandResponse
    {
        public byte ProductId { get; private set; }
        public byte HwVersion { get; private set; }

        public HwInfoResponse() { }
        public HwInfoResponse(SlProtocolMessage message)
        {
            if (message == null)
                return;

            ProductId = message.Data[1];
            HwVersion = message.Data[2];
        }
    }
}
