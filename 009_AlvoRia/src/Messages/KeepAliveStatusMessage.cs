/*
 * A message that reports whether the keep-alive loop Started or Stopped; its status is fixed at
 * construction.
 */
namespace AlvoRia.Messages
{
    public class KeepAliveStatusMessage
    {
        public enum StatusType
        {
            Started,
            Stopped
        }

        public StatusType Status { get; }

        public KeepAliveStatusMessage(StatusType status)
        {
            Status = status;
        }
    }
}
