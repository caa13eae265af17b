namespace AlvoRia.Services.DeviceConfiguration
{
    /// <summary>
    /// An item that the device configuration service lists.
    /// </summary>
    public interface IDeviceConfigItem
    {
    }
}
