namespace AlvoRia.Models.DeviceConfig
{
    /// <summary>
    /// A recent search of the device configuration, as kept in the search history file.
    /// </summary>
    public class DeviceConfigSearchModel
    {
        public string QueryName { get; set; }
    }
}
