using System;
using System.Threading.Tasks;
using AlvoRia.Models.Products;

namespace AlvoRia.Services.App
{
    public enum PlatformType
    {
        Android,
        IOS,
        Windows
    }

    /// <summary>
    /// The running app as the core sees it: its platform, its container and the product scope of
    /// the connected device.
    /// </summary>
    public interface IApp
    {
        IocManager IocManager { get; }
        PlatformType Platform { get; }
        int SystemVersion { get; }
        string AppVersion { get; }
        bool IsEmulator { get; }
        bool UseSecurePassword { get; }
        bool HasSoundPushSupport { get; }
        bool HasFirmwareUpdateSupport { get; }

        /// <summary>
        /// Opens the scope of one device: its product and a communication interface of comIfType.
        /// </summary>
        void EnterProductScope(DeviceInfo deviceInfo, Type comIfType);

        void RemoveBonding(DeviceInfo deviceInfo);

        Task<Xamarin.Essentials.PermissionStatus> CheckStatusBLEPermissionAsync();

        Task<Xamarin.Essentials.PermissionStatus> RequestBLEPermissionAsync();
    }
}
