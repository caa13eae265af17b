/*
 * Declares which feature screens GL6 offers, identified by view model type, as the
 * DeviceFeaturesConfig resolved for GL6. Edit info, configuration, bookmarks and configuration
 * storage are always declared.
 */
using AlvoRia.Services.App;
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.ViewModels;
using AlvoRia.ViewModels.DeviceFirmware;
using Unity;

namespace AlvoRia.Models.Products.GL6
{
    [ContextResolution(typeof(DeviceFeaturesConfig), typeof(GL6))]
    public class GL6FeaturesConfig : DeviceFeaturesConfig
    {
        public GL6FeaturesConfig(IApp app)
        {
            DeclareFeatures(
                typeof(DeviceEditInfoViewModel),
                typeof(DeviceConfigViewModel)
            );

            DeclareFeatures(
                typeof(DeviceConfigBookmarksViewModel)
            );

            // The firmware screen is declared only when the injected app reports Android, so other
            // platforms never list it.
            if(app.Platform == PlatformType.Android)
            {
                DeclareFeatures(
                    typeof(DeviceFirmwareViewModel)
                );
            }

            DeclareFeatures(
                typeof(ConfigStorageViewModel)
            );

            // The configuration feature gets a PendingDownload tag while the device info reports
            // pending configuration, and no tag otherwise.
            DeclareFeatureTags(
                (typeof(DeviceConfigViewModel), new DeviceFeatureTags(
                    x => x.DeviceInfo.HasPendingConfiguration ? DeviceFeatureTagType.PendingDownload : DeviceFeatureTagType.None
                    ))
            );
        }
    }
}
