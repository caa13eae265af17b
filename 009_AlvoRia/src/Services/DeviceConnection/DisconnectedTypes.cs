namespace AlvoRia.Services.DeviceConnection
{
    /// <summary>
    /// How a connection ended: not at all yet, or closed by the app itself.
    /// </summary>
    public enum DisconnectedTypes
    {
        None,
        Controlled
    }
}
