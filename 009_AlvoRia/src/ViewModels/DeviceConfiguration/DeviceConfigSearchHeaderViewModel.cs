using AlvoRia.ViewModels.Controls;

namespace AlvoRia.ViewModels.DeviceConfiguration
{
    /// <summary>
    /// The header row above the recent searches.
    /// </summary>
    public class DeviceConfigSearchHeaderViewModel : ISimpleTextViewModel
    {
        public string Text { get; }

        public DeviceConfigSearchHeaderViewModel(string text)
        {
            Text = text;
        }
    }
}
