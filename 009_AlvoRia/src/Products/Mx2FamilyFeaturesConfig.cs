/*
 * Feature set for MX2, SL1 and SL2: edit info, configuration, alarm simulation, diagnostics,
 * bookmarks and config storage, added in that order. Alarm simulation is visible only from
 * firmware 2.0 up, and configuration is tagged as pending download while the device info reports
 * pending configuration.
 */
using System;
using AlvoRia.Models.DeviceFeatures;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.ViewModels;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(DeviceFeaturesConfig), typeof(MX2))]
	[ContextResolution(typeof(DeviceFeaturesConfig), typeof(SL1))]
	[ContextResolution(typeof(DeviceFeaturesConfig), typeof(SL2))]
	public class Mx2FamilyFeaturesConfig : DeviceFeaturesConfig
	{
		public Mx2FamilyFeaturesConfig(IProduct device)
		{
			FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceEditInfoViewModel>());
			FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceConfigViewModel>());
			// Version comparison goes component by component: firmware 1.9 hides the feature,
			// while 2.0 and 2.0.1 show it.
			FeatureDeclarations.Add(new DeviceFeatureDeclaration<SimulateTestAlarmViewModel>(isVisible: device.DeviceInfo.FirmwareVersion >= new Version(2, 0)));
			FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceDiagnosticsViewModel>());
			FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceConfigBookmarksViewModel>());
			FeatureDeclarations.Add(new DeviceFeatureDeclaration<ConfigStorageViewModel>());
			DeclareFeatureTags(
				(typeof(DeviceConfigViewModel), new DeviceFeatureTags(featureTag: x => x.DeviceInfo.HasPendingConfiguration
					? DeviceFeatureTagType.PendingDownload
					: DeviceFeatureTagType.None))
			);
		}
	}

}
