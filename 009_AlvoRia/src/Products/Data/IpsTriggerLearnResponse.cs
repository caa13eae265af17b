/*
 * Response carrying a status code; no constructor here parses a message, so State is set by
 * callers and defaults to Nak.
 */
using AlvoRia.ComInterfaces;

namespace AlvoRia.Products.Data
{
    public class IpsTriggerLearnResponse : SerialDataCommandResponse
    {
        public Status State { get; set; }

        public enum Status
        {
            Nak = 0,
            Ack = 1,
            BusyWait = 2,
            NotAccepted = 3,
            Timeout = 4,
            Error = 5,
            Reserved = 0xFF
        }
    }
}
