/*
 * Feature set for IPS: edit info, configuration, bookmarks, position learning and config storage.
 * The configuration feature is tagged as pending download while the device info reports pending
 * configuration, and carries no tag otherwise.
 */
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.ViewModels;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(DeviceFeaturesConfig), typeof(IPS))]
	public class IpsFeaturesConfig : DeviceFeaturesConfig
	{
		public IpsFeaturesConfig()
		{
			DeclareFeatures(
				typeof(DeviceEditInfoViewModel),
				typeof(DeviceConfigViewModel),
				typeof(DeviceConfigBookmarksViewModel),
				typeof(DevicePositionLearningViewModel),
				typeof(ConfigStorageViewModel));
			
			DeclareFeatureTags(
				(typeof(DeviceConfigViewModel), new DeviceFeatureTags(featureTag: x => x.DeviceInfo.HasPendingConfiguration
					? DeviceFeatureTagType.PendingDownload
					: DeviceFeatureTagType.None))
			);
		}
	}

}
