/*
 * Defines the SL6 product with a fixed numeric ID, and a features configuration built from app
 * capabilities, the product's device data and the communication interface: four features always,
 * sound files and firmware when their conditions hold, then three more.
 */
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.Models.Products;
using AlvoRia.ViewModels;
using AlvoRia.ViewModels.DeviceSoundFiles;
using AlvoRia.ViewModels.DeviceFirmware;
using AlvoRia.Products;
using AlvoRia.Services.App;
using AlvoRia.ComInterfaces;

namespace AlvoRia.Products
{
    public class SL6 : Product
    {
        public SL6()
        { }

        public static readonly int ID = 24;
    }

    [ContextResolution(typeof(DeviceFeaturesConfig), typeof(SL6))]
    public class SL6FeaturesConfig : DeviceFeaturesConfig
    {
        public SL6FeaturesConfig(IApp app, IProduct product, IComIf comIf)
        {
            DeclareFeatures(
                typeof(DeviceEditInfoViewModel),
                typeof(DeviceConfigViewModel),
                typeof(SimulateTestAlarmViewModel),
                typeof(DeviceDiagnosticsViewModel));

            if (app.HasSoundPushSupport)
            {
                DeclareFeatures(
                    typeof(DeviceSoundFileViewModel));
            }

            // Firmware appears with app firmware-update support on iOS, or on any platform when
            // the device supports a BLE bootloader or comIf.IsPhony is true; product.DeviceInfo is
            // read only when the iOS check fails, and throws there if null.
            if ((app.HasFirmwareUpdateSupport && (app.Platform == PlatformType.IOS))
                || (product.DeviceInfo.SupportBleBootloader || comIf.IsPhony))
            {
                DeclareFeatures(
                    typeof(DeviceFirmwareViewModel));
            }

            DeclareFeatures(
                typeof(DeviceConfigBookmarksViewModel),
                typeof(ConfigStorageViewModel),
                typeof(DeviceWizardViewModel)
            );

            DeclareFeatureTags(
                (typeof(DeviceConfigViewModel), new DeviceFeatureTags(deviceInfo => deviceInfo.DeviceInfo.HasPendingConfiguration ? DeviceFeatureTagType.PendingDownload : DeviceFeatureTagType.None)));
        }
    }
}
