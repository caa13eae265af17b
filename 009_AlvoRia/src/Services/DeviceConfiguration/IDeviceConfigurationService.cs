using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceConfiguration
{
    public interface IDeviceConfigurationService
    {
        /// <summary>
        /// Loads the connected device's configuration definition and bookmarks.
        /// </summary>
        Task InitializeAsync();
    }
}
