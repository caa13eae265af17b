using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.ComInterfaces
{
    /// <summary>
    /// A link to a device: commands go out with Send or SendReceive, unsolicited frames come in as
    /// MessageReceived. A phony link belongs to a demo device and reaches no hardware.
    /// </summary>
    public interface IComIf
    {
        bool IsPhony { get; }
        bool HideDisconnectView { get; set; }

        event EventHandler<SlProtocolMessage> MessageReceived;

        void Initialize();

        Task Disconnect();

        Task Send(SerialDataCommand command, CancellationToken cancellationToken);

        /// <summary>
        /// Sends the command and waits for its answer, which the command parses into its Response.
        /// </summary>
        Task SendReceive(SerialDataCommand command, CancellationToken cancellationToken);
    }
}
