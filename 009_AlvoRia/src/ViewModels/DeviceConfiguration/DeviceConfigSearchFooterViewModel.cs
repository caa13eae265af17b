using System;
using AlvoRia.ViewModels.Controls;

namespace AlvoRia.ViewModels.DeviceConfiguration
{
    /// <summary>
    /// The row below the recent searches that clears them.
    /// </summary>
    public class DeviceConfigSearchFooterViewModel : ISimpleTextViewModel
    {
        public string Text { get; }

        public Action OnItemClicked { get; set; }

        public DeviceConfigSearchFooterViewModel(string text)
        {
            Text = text;
        }
    }
}
