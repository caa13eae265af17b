/*
 * Wraps a whole message unchanged for callers that read it themselves; a null message leaves the
 * property null.
 */
using AlvoRia.ComInterfaces;

namespace AlvoRia.Products.Data
{
    public class SlProtocolMessageResponse : SerialDataCommandResponse
    {
        public SlProtocolMessage SlProtocolMessage { get; private set; }

        public SlProtocolMessageResponse() { }
        public SlProtocolMessageResponse(SlProtocolMessage message)
        {
            if (message == null)
                return;

            SlProtocolMessage = message;
        }
    }
}
