using AlvoRia.Services.ComInterfaces;

namespace AlvoRia.ComInterfaces
{
    /// <summary>
    /// A send that comes back (a timeout or a cancellation throws instead) is Ok.
    /// </summary>
    public enum SendReceiveState
    {
        Ok
    }

    /// <summary>
    /// The answer to a command, in the form of the link it came over.
    /// </summary>
    public class SendReceiveResult
    {
        public SendReceiveState SendReceiveState { get; set; }
        public SlProtocolMessage ReceivedMessage { get; set; }
        public BootloaderProtocolMessage ReceivedBootloaderMessage { get; set; }
        public USBProtocolMessage ReceivedUSBProtocolMessage { get; set; }
    }

    /// <summary>
    /// A command whose answer is parsed into TResponse, built from the received frame.
    /// </summary>
    public class SerialDataCommand<TResponse> : SerialDataCommand where TResponse : SerialDataCommandResponse
    {
        public new TResponse Response => (TResponse)base.Response;

        public TResponse GetResponse() => Response;

        public SerialDataCommand()
        {
        }

        public SerialDataCommand(byte command) : base(command)
        {
        }

        public SerialDataCommand(byte command, params byte[] data) : base(command, data)
        {
        }

        public override void ParseResponse(SendReceiveResult sendReceiveResult)
        {
            var response = Parse(sendReceiveResult.ReceivedMessage);
            response.SendReceiveState = sendReceiveResult.SendReceiveState;
            response.ReceivedMessage = sendReceiveResult.ReceivedMessage;
            response.ReceivedBootloaderMessage = sendReceiveResult.ReceivedBootloaderMessage;
            response.ReceivedUSBProtocolMessage = sendReceiveResult.ReceivedUSBProtocolMessage;
            base.Response = response;
        }

        /// <summary>
        /// By default the response's constructor that takes the frame reads it.
        /// </summary>
        protected virtual TResponse Parse(SlProtocolMessage message)
        {
            return (TResponse)System.Activator.CreateInstance(typeof(TResponse), new object[] { message });
        }
    }

    /// <summary>
    /// A step that failed without breaking the link; its message is a localization key.
    /// </summary>
    public class NonCriticalException : System.Exception
    {
        public NonCriticalException(string message) : base(message)
        {
        }
    }
}
