/*
 * Carries no data; MessengerHub delivers it by its type alone.
 */
namespace AlvoRia.Messages
{
    public class BleDisconnectedMessage
    {
    }
}
