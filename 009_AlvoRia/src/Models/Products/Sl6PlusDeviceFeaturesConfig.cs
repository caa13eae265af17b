/*
 * Builds the feature list for SL6Plus devices, which its ContextResolution attribute ties to that
 * product. The constructor declares the core features first, then adds sound-file and firmware
 * features based on app and device capabilities, and finally tags the config feature.
 */
using AlvoRia.ViewModels;
using AlvoRia.ComInterfaces;
using AlvoRia.Services.App;
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.ViewModels.DeviceFirmware;
using AlvoRia.ViewModels.DeviceSoundFiles;

namespace AlvoRia.Models.Products
{
    [ContextResolution(typeof(DeviceFeaturesConfig), typeof(SL6Plus))]
    public class Sl6PlusDeviceFeaturesConfig : DeviceFeaturesConfig
    {
        public Sl6PlusDeviceFeaturesConfig(IApp app, IProduct product, IComIf comIf)
        {
            DeclareFeatures(typeof(DeviceEditInfoViewModel), typeof(DeviceConfigViewModel),
                typeof(SimulateTestAlarmViewModel), typeof(DeviceDiagnosticsViewModel));

            if (app.HasSoundPushSupport)
            {
                DeclareFeatures(typeof(DeviceSoundFileViewModel));
            }

            // Because && binds tighter than ||, firmware is offered on Windows with update
            // support, or whenever the device supports a BLE bootloader, or when the interface is
            // phony.
            if (app.HasFirmwareUpdateSupport && app.Platform == PlatformType.Windows || (product.DeviceInfo.SupportBleBootloader || comIf.IsPhony))
            {
                DeclareFeatures(typeof(DeviceFirmwareViewModel));
            }
            

            DeclareFeatures(typeof(DeviceConfigBookmarksViewModel), typeof(ConfigStorageViewModel), typeof(DeviceWizardViewModel));

            // The config feature shows PendingDownload while the device has pending configuration;
            // the other three tag slots are left null.
            DeclareFeatureTags(
                (typeof(DeviceConfigViewModel), new DeviceFeatureTags(x => x.DeviceInfo.HasPendingConfiguration ? DeviceFeatureTagType.PendingDownload : DeviceFeatureTagType.None, null, null, null))
            );
        }
    }
}
