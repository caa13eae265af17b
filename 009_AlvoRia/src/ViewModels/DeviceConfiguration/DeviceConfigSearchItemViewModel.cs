using System;

namespace AlvoRia.ViewModels.DeviceConfiguration
{
    /// <summary>
    /// A recent search of the configuration search; it can be opened again or deleted.
    /// </summary>
    public class DeviceConfigSearchItemViewModel
    {
        public string QueryName { get; }

        public Action<DeviceConfigSearchItemViewModel> OnItemDeleted { get; set; }
        public Action<string> OnItemClicked { get; set; }

        public DeviceConfigSearchItemViewModel(string queryName)
        {
            QueryName = queryName;
        }

        public void DeleteSearchQuery()
        {
            OnItemDeleted?.Invoke(this);
        }

        public void Clicked()
        {
            OnItemClicked?.Invoke(QueryName);
        }
    }
}
