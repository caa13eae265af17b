using System;
using ValviMex.Localization;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceConfiguration;

namespace AlvoRia.ViewModels.Scan
{
    /// <summary>
    /// One scanned unit in the scan list: its texts, its cloud sync state and the actions of its
    /// buttons. The texts are read from DeviceInfo on every access, so a rebind shows the latest.
    /// </summary>
    public class ScanDeviceViewModel : IClickable
    {
        private readonly ILocalizer localizer;

        public DeviceInfo DeviceInfo { get; }

        public Action<object> OnClick { get; set; }
        public Action<object> OnConnectButtonClick { get; set; }
        public Action<object> OnDownloadPendingConfigurationClick { get; set; }
        public Action<object> OnManualClick { get; set; }
        public Action<object> OnUpateFirmwareClick { get; set; }

        public bool ShowFirmwareBtn { get; set; }
        public bool IsInBootloader { get; set; }

        public string BtnConnectText => localizer["CONNECT"];
        public string BtnRefreshText => localizer["DOWNLOAD"];
        public string BtnDocsText => localizer["MANUALS"];
        public string BtnFirmwareUpdateText => localizer["FIRMWARE_UPDATE_BUTTON"];

        public string ProductName => DeviceInfo.ProductInfo.Name;
        public string VersionText => localizer["FIRMWARE_VERSION"] + " " + DeviceInfo.FirmwareVersion;
        public string SerialNumber => DeviceInfo.Serial;
        public string Icon => DeviceInfo.ProductInfo.Icon;

        public string Description => DeviceInfo.Note;
        public bool IsDescriptionVisible => !string.IsNullOrEmpty(Description);
        public string ErrorText => DeviceInfo.ErrorMessage;
        public bool IsErrorTextVisible => DeviceInfo.Synchronized == Synchronized.Failed && !string.IsNullOrEmpty(ErrorText);

        public bool HasPendingConfiguration => DeviceInfo.HasPendingConfiguration;
        public bool IsDisabled => DeviceInfo.IsDisabled;

        /// <summary>
        /// The drawable that shows how far the unit's cloud information has come.
        /// </summary>
        public string SyncIcon => DeviceInfo.Synchronized switch
        {
            Synchronized.Successful => "ic_done_green",
            Synchronized.Pending => "ic_schedule_gray",
            Synchronized.Active => "ic_autorenew_blue",
            _ => "ic_warning"
        };

        public ScanDeviceViewModel(DeviceInfo deviceInfo, ILocalizer localizer)
        {
            DeviceInfo = deviceInfo;
            this.localizer = localizer;
        }
    }
}
