/*
 * Extends the base device info with a sound index version, node ID and operation mode, each tagged
 * for the device root display, with node ID and operation mode placed at order 40 and 50; the
 * sound index version is also tagged for crash info.
 */
using System;
using AlvoRia.Models.BLE;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.Products;

namespace AlvoRia.Products
{
	public class FDTxDeviceInfo : DeviceInfo, ISoundIndexContainer
	{
		[CrashInfo("FDT5DeviceSoundIndexVersion")]
		[DeviceRootDisplay("SOUND_INDEX_VERSION")]
		public Version SoundIndexVersion { get; set; }

		[DeviceRootDisplay("NODE_ID", Order = 40)]
		public string NodeId { get; set; }

		[DeviceRootDisplay("OPERATION_MODE", Order = 50)]
		public FDTxConfigurationHandler.OperationModeType OperationMode { get; set; }

		public FDTxDeviceInfo(ProductInfo productInfo) : base(productInfo)
		{
			// A device known only by its product info starts at the app's latest sound index file
			// version; the Bluetooth constructor below sets none of the three properties itself.
			SoundIndexVersion = new Version(AppData.LatestSoundIndexFileVersion);
		}

		public FDTxDeviceInfo(ProductInfo productInfo, string serial, Version fwV, Version hwV, Plugin.BLE.Abstractions.Contracts.IDevice leDevice, BleService bleService) : base(productInfo, serial, fwV, hwV, leDevice, bleService)
		{
		}
	}

}
