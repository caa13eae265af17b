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
        Failed,
        // The names the cloud sync indication reads; nothing needed no upload yet.
        Done = Successful,
        Unknown = Failed,
        NotNecessary
    }
}
