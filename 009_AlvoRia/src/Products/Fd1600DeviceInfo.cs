/*
 * Adds FD1600 details to the device root display, sorted by order 40 to 70: unit ID, main mode
 * with its value localized, sound index version and MAC address. The product-info-only constructor
 * fills placeholders: the app's latest sound index version, an undetermined unit ID, Normal main
 * mode and a placeholder MAC text. The Bluetooth constructor sets none of these itself.
 */
using System;
using AlvoRia.Models.BLE;
using AlvoRia.Models.Products;
using AlvoRia.Services.DeviceSoundIndexFileSystem;

namespace AlvoRia.Products
{
	public class FD1600DeviceInfo : DeviceInfo, ISoundIndexContainer
	{
		[DeviceRootDisplay("UNIT_ID", Order = 40)]
		public string UnitId { get; set; }

		[DeviceRootDisplay("MAIN_MODE", Order = 50, LocalizeValue = true)]
		public FD1600ConfigurationHandler.MainMode MainMode { get; set; }

		[DeviceRootDisplay("SOUND_INDEX_VERSION", Order = 60)]
		public Version SoundIndexVersion { get; set; }

		[DeviceRootDisplay("MAC_ADDRESS", Order = 70)]
		public string MacAddress { get; set; }

		public FD1600DeviceInfo(ProductInfo productInfo) : base(productInfo)
		{
			SoundIndexVersion = new Version(AppData.LatestSoundIndexFileVersion);
			UnitId = "<Undetermined>";
			MainMode = FD1600ConfigurationHandler.MainMode.Normal;
			MacAddress = "00-00-00-00-00-00";
		}

		public FD1600DeviceInfo(ProductInfo productInfo, string serial, Version fwV, Version hwV, Plugin.BLE.Abstractions.Contracts.IDevice leDevice, BleService bleService) :
			base(productInfo, serial, fwV, hwV, leDevice, bleService)
		{
		}
	}
}
