using Microsoft.Extensions.Logging;

namespace AlvoRia.Services.ComInterfaces
{
    /// <summary>
    /// A thread safe sender of UDS messages. Timing critical messages are sent in a very controlled manner.
    /// </summary>
    public abstract class USBThreadsafeTransmitter : ThreadsafeTransmitter
    {
        /// <summary>
        /// Adds no behaviour of its own. The base class's 400 ms frame reassembly and first-byte
        /// reply matching apply unchanged.
        /// </summary>
        public USBThreadsafeTransmitter(ILogger logger) : base(logger)
        {
        }
    }
}
