/*
 * Has no data; its type alone is the signal that subscribers match.
 */
namespace AlvoRia.Messages
{
    public class KeepAliveStopMessage
    {
    }
}
