/*
 * Wraps one device request together with its parsed response. The constructors fill different
 * request forms: the command byte plus a USBProtocolMessage, a prebuilt SlProtocolMessage, a
 * USBProtocolMessage alone, or a BootloaderProtocolMessage; the other forms stay null.
 * ParseResponse copies a send/receive result into Response, and ResetResponse clears it so the
 * command can be sent again.
 */
using AlvoRia.Services.ComInterfaces;

namespace AlvoRia.ComInterfaces
{
	public class SerialDataCommand
	{
        private SlProtocolMessage _requestMessage;

        protected virtual byte CommandByte { get; set; }

        public int? TimeoutOverride { get; set; }
        public SerialDataCommandResponse Response { get; protected set; }

        public USBProtocolMessage USBMessage { get; }

        public BootloaderProtocolMessage BootloaderProtocolMessage { get; }

		/// <summary>
		/// Gets or sets the request message.
		/// </summary>
		/// <value>The request message.</value>
		public SlProtocolMessage RequestMessage
		{
			get
            {
                // Built lazily on first read from CommandByte with no data, so a command made only
                // from a byte still has a request message; the result is cached for later reads.
                _requestMessage ??= new SlProtocolMessage(CommandByte, new byte[] { });
                return _requestMessage;
            }
			protected set => _requestMessage = value;
		}

		public SerialDataCommand()
		{
		}

		public SerialDataCommand(byte command)
		{
			CommandByte = command;
            USBMessage = new USBProtocolMessage(command);
		}

		public SerialDataCommand(byte command, params byte[] data)
		{
			RequestMessage = new SlProtocolMessage(command, data);
		}

        public SerialDataCommand(USBProtocolMessage usbProtocolMessage)
        {
            USBMessage = usbProtocolMessage;
        }

        public SerialDataCommand(BootloaderProtocolMessage bootloaderProtocolMessage)
        {
            BootloaderProtocolMessage = bootloaderProtocolMessage;
        }

        public virtual void ParseResponse(SendReceiveResult sendReceiveResult)
        {
            // Virtual, so derived commands can override it to parse the result into their own
            // response type.
            Response = new SerialDataCommandResponse(sendReceiveResult);
        }

        public void ResetResponse()
        {
            Response = null;
        }
    }

    public class SerialDataCommandResponse : SendReceiveResult
    {
        public SerialDataCommandResponse()
        {
        }

		public SerialDataCommandResponse(SlProtocolMessage message)
		{
		}

        /// <summary>
        /// Copies the send/receive state and all three received message forms from the given
        /// result.
        /// </summary>
        public SerialDataCommandResponse(SendReceiveResult sendReceiveResult)
        {
            SendReceiveState = sendReceiveResult.SendReceiveState;
            ReceivedMessage = sendReceiveResult.ReceivedMessage;
            ReceivedBootloaderMessage = sendReceiveResult.ReceivedBootloaderMessage;
            ReceivedUSBProtocolMessage = sendReceiveResult.ReceivedUSBProtocolMessage;
        }
    }
}
