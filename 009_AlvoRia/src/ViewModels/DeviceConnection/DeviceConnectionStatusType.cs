/*
 * Lists connection states. NotConnected is first, so it is the default value.
 */
namespace AlvoRia.ViewModels.DeviceConnection
{
    public enum DeviceConnectionStatusType
    {
        NotConnected,
        Connecting,
        Connected
    }
}
