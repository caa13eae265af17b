/*
 * Builds the FD1600 feature list in a fixed order, ending with config storage and the wizard.
 * Position learning is visible only when the device's main mode is CANEncoder, ExternalPositionBle
 * or ExternalPositionCan. While the device info reports pending configuration, the configuration
 * feature is tagged as pending download.
 */
using System.Collections.Generic;
using System.Linq;
using AlvoRia.Models.DeviceFeatures;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.ViewModels;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(DeviceFeaturesConfig), typeof(FD1600))]
	public class Fd1600DeviceFeaturesConfig : DeviceFeaturesConfig
	{
		public Fd1600DeviceFeaturesConfig(IProduct device)
		{
			// Requires DeviceInfo to be an FD1600DeviceInfo, since MainMode is read from the
			// as-cast result; e.g. MainMode Normal, the default set by that class's product-info
			// constructor, matches none of the three modes and hides position learning.
			var posLearningEnabled = new List<FD1600ConfigurationHandler.MainMode>
			{
				FD1600ConfigurationHandler.MainMode.CANEncoder,
				FD1600ConfigurationHandler.MainMode.ExternalPositionBle,
				FD1600ConfigurationHandler.MainMode.ExternalPositionCan
			}.Any(lm => lm == (device.DeviceInfo as FD1600DeviceInfo).MainMode);

			FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceEditInfoViewModel>());
			FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceConfigViewModel>());
			FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceConfigBookmarksViewModel>());
			FeatureDeclarations.Add(new DeviceFeatureDeclaration<DevicePositionLearningViewModel>(isVisible: posLearningEnabled));
			FeatureDeclarations.Add(new DeviceFeatureDeclaration<ConfigStorageViewModel>());
			FeatureDeclarations.Add(new DeviceFeatureDeclaration<DeviceWizardViewModel>());
			DeclareFeatureTags(
				(typeof(DeviceConfigViewModel), new DeviceFeatureTags(featureTag: x => x.DeviceInfo.HasPendingConfiguration
					? DeviceFeatureTagType.PendingDownload
					: DeviceFeatureTagType.None)));
		}
	}

}
