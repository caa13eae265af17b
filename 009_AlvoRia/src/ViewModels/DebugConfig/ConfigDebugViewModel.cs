using AlvoRia.Models.Products;

namespace AlvoRia.ViewModels.DebugConfig
{
    /// <summary>
    /// Shows the configuration debug text of the connected device.
    /// </summary>
    public class ConfigDebugViewModel : ViewModel
    {
        private readonly IProduct device;

        public string Text => device.DeviceInfo.ConfigDebugInfo;

        public ConfigDebugViewModel(IProduct device)
        {
            this.device = device;
        }
    }
}
