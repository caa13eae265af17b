using System;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.KeepAlivePoll;

namespace AlvoRia.Messages
{
    /// <summary>
    /// Starts the keep-alive loop over comIf; without a config the request is disabled.
    /// </summary>
    public class KeepAliveStartMessage
    {
        public IComIf ComIf { get; }
        public bool Disabled => config == null;
        public Func<SerialDataCommand> KeepAliveCommand => config.NewKeepAliveCommand;
        public int Delay => config.Delay;

        private readonly KeepAliveConfig config;

        public KeepAliveStartMessage(IComIf comIf, KeepAliveConfig config)
        {
            ComIf = comIf;
            this.config = config;
        }
    }
}
