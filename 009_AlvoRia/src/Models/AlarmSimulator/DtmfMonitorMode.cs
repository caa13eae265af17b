namespace AlvoRia.Models.AlarmSimulator
{
    /// <summary>
    /// How DTMF traffic reaches the app: the device sends it unasked (Listener), or the app polls
    /// the device's queue (Poller).
    /// </summary>
    public enum DtmfMonitorMode
    {
        Listener,
        Poller
    }
}
