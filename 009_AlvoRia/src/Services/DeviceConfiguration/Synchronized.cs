namespace AlvoRia.Services.DeviceConfiguration
{
    /// <summary>
    /// Where a change stands on its way to the device or the cloud.
    /// </summary>
    public enum Synchronized
    {
        Successful,
        Pending,
        Active,
        Failed
    }
}
