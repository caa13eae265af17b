/*
 * Holds a delegate that produces the keep-alive serial command, plus an integer delay; both stay
 * settable after construction.
 */
using System;
using AlvoRia.ComInterfaces;

namespace AlvoRia.Models.KeepAlivePoll
{
    public class KeepAliveConfig
    {
        public KeepAliveConfig(Func<SerialDataCommand> command, int delay)
        {
            this.NewKeepAliveCommand = command;
            this.Delay = delay;
        }

        public Func<SerialDataCommand> NewKeepAliveCommand { get; set; }
        public int Delay { get; set; }
    }
}
