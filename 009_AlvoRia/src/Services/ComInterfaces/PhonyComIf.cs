/*
 * Implements IComIf with no transport: Send and SendReceive complete at once, Disconnect and
 * Initialize do nothing, MessageReceived is never raised, and IsPhony always reports true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ValviMex.Localization;
using AlvoRia.ComInterfaces;

namespace AlvoRia.Services.ComInterfaces
{
    public class PhonyComIf : IComIf
    {
        public bool IsPhony { get { return true; } }

        public bool HideDisconnectView { get; set; }

        public bool SetDemoValue { get; set; }

        public event EventHandler<SlProtocolMessage> MessageReceived;

        public async Task Disconnect()
        {

        }

        public void Initialize()
        {
        }

        public Task Send(SerialDataCommand command, CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The command is left untouched; no response is reset or parsed.
        /// </summary>
        public Task SendReceive(SerialDataCommand command, CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }
}
