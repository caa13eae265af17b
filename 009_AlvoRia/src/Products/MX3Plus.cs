/*
 * Defines the MX3Plus product and its features configuration, which declares the same features as
 * MX3 plus DeviceVolumeControlViewModel, and tags the configuration feature with PendingDownload
 * whenever the argument's DeviceInfo.HasPendingConfiguration is true, None otherwise.
 */
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.Models.Products;
using AlvoRia.ViewModels;
using AlvoRia.ViewModels.DeviceSoundFiles;
using AlvoRia.ViewModels.DeviceFirmware;
using AlvoRia.Products;

namespace AlvoRia.Products
{
    /// <summary>
    /// Has no members of its own; device data arrives through Product.SetDeviceInfo.
    /// </summary>
    public class MX3Plus : Product
    {
        public MX3Plus()
        { }
    }

    /// <summary>
    /// Pairs this class with DeviceFeaturesConfig and MX3Plus.
    /// </summary>
    [ContextResolution(typeof(DeviceFeaturesConfig), typeof(MX3Plus))]
    public class Mx3PlusFeaturesConfig : DeviceFeaturesConfig
    {
        public Mx3PlusFeaturesConfig()
        {
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<DeviceEditInfoViewModel>());
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<DeviceConfigViewModel>());
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<SimulateTestAlarmViewModel>());
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<DeviceDiagnosticsViewModel>());
            // Volume control sits between diagnostics and bookmarks in declaration order; the
            // level range and commands bound to MX3Plus are set in Mx3PlusDeviceVolumeConfig.
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<DeviceVolumeControlViewModel>());
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<DeviceConfigBookmarksViewModel>());
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<ConfigStorageViewModel>());

            DeclareFeatureTags(
                (typeof(DeviceConfigViewModel), new DeviceFeatureTags(deviceInfo => deviceInfo.DeviceInfo.HasPendingConfiguration ? DeviceFeatureTagType.PendingDownload : DeviceFeatureTagType.None)));
        }
    }
}
