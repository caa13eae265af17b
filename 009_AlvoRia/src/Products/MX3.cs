/*
 * Defines the MX3 product with a fixed numeric ID, and a features configuration bound to MX3 that
 * declares six view-model features and tags the configuration feature with PendingDownload while
 * the device has configuration waiting.
 */
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.Models.Products;
using AlvoRia.ViewModels;
using AlvoRia.ViewModels.DeviceSoundFiles;
using AlvoRia.ViewModels.DeviceFirmware;
using AlvoRia.Products;

namespace AlvoRia.Products
{
    public class MX3 : Product
    {
        public MX3()
        { }

        /// <summary>
        /// Static readonly: readable without an instance, fixed after type initialization.
        /// </summary>
        public static readonly int ID = 34;
    }

    /// <summary>
    /// Pairs this class with DeviceFeaturesConfig and MX3.
    /// </summary>
    [ContextResolution(typeof(DeviceFeaturesConfig), typeof(MX3))]
    public class Mx3FeaturesConfig : DeviceFeaturesConfig
    {
        public Mx3FeaturesConfig()
        {
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<DeviceEditInfoViewModel>());
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<DeviceConfigViewModel>());
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<SimulateTestAlarmViewModel>());
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<DeviceDiagnosticsViewModel>());
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<DeviceConfigBookmarksViewModel>());
            this.FeatureDeclarations.Add(new AlvoRia.Models.DeviceFeatures.DeviceFeatureDeclaration<ConfigStorageViewModel>());

            // The flag is read when the lambda runs, not at construction; a true
            // HasPendingConfiguration gives PendingDownload, false gives None.
            DeclareFeatureTags(
                (typeof(DeviceConfigViewModel), new DeviceFeatureTags(deviceInfo => deviceInfo.DeviceInfo.HasPendingConfiguration ? DeviceFeatureTagType.PendingDownload : DeviceFeatureTagType.None)));
        }
    }
}
