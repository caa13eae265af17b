namespace AlvoRia.Models.DeviceDiagnostics
{
    /// <summary>
    /// One state property of a bus station.
    /// </summary>
    public class UnitStateProperty
    {
    }
}
