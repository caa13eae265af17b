/*
 * Declares the S3000 feature set: edit info, configuration, test-alarm simulation, diagnostics,
 * config storage and bookmarks. It also adds a tag that can mark configuration as pending
 * download.
 */
using AlvoRia.Models.DeviceFeatures;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.ViewModels;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(DeviceFeaturesConfig), typeof(S3000))]
    public class S3000FeaturesConfig : DeviceFeaturesConfig
    {
        public S3000FeaturesConfig(IProduct device)
            : base()
        {
            FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceEditInfoViewModel>());
            FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceConfigViewModel>());
            // The flag passed here is true only for firmware 2.0 or newer. For example, 1.9 gives
            // false, while 2.0 or 2.1 gives true.
            FeatureDeclarations.Add(
                new DeviceFeatureDeclaration<SimulateTestAlarmViewModel>(
                    device.DeviceInfo.FirmwareVersion >= new System.Version(2, 0)));
            FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceDiagnosticsViewModel>());
            FeatureDeclarations.Add(new DeviceFeatureDeclaration<ConfigStorageViewModel>());
            FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceConfigBookmarksViewModel>());

            // The tag is worked out from the DeviceInfo of the object passed to the lambda. It
            // gives PendingDownload while HasPendingConfiguration is set, and None otherwise.
            DeclareFeatureTags(
                (typeof(DeviceConfigViewModel), new DeviceFeatureTags(_ => 
                    (_.DeviceInfo.HasPendingConfiguration)
                    ? DeviceFeatureTagType.PendingDownload
                    : DeviceFeatureTagType.None))
            );
        }
    }
}
