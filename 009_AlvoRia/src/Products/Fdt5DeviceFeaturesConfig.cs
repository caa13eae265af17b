/*
 * Feature set shared by the six FDT product types named in the ContextResolution attributes: edit
 * info, configuration, config storage and bookmarks. The configuration feature gets a
 * pending-download tag whenever the device info reports pending configuration, and no tag
 * otherwise; unlike the FD1600, no position learning or wizard is declared.
 */
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.ViewModels;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(DeviceFeaturesConfig), typeof(FDT4))]
	[ContextResolution(typeof(DeviceFeaturesConfig), typeof(FDT5))]
	[ContextResolution(typeof(DeviceFeaturesConfig), typeof(FDT7))]
	[ContextResolution(typeof(DeviceFeaturesConfig), typeof(FDT4Octans))]
	[ContextResolution(typeof(DeviceFeaturesConfig), typeof(FDT5Octans))]
	[ContextResolution(typeof(DeviceFeaturesConfig), typeof(FDT7Octans))]
	public class Fdt5DeviceFeaturesConfig : DeviceFeaturesConfig
	{
		public Fdt5DeviceFeaturesConfig()
		{
			DeclareFeatures(
				typeof(DeviceEditInfoViewModel),
				typeof(DeviceConfigViewModel),
				typeof(ConfigStorageViewModel),
				typeof(DeviceConfigBookmarksViewModel));

			DeclareFeatureTags(
				(typeof(DeviceConfigViewModel), new DeviceFeatureTags(featureTag: x => x.DeviceInfo.HasPendingConfiguration
					? DeviceFeatureTagType.PendingDownload
					: DeviceFeatureTagType.None))
			);
		}
	}

}
