/*
 * Device info for telephone products that adds a phone number, shown on the device root display
 * with its key hidden in the scanner display.
 */
using Plugin.BLE.Abstractions.Contracts;
using AlvoRia.Models.BLE;

namespace AlvoRia.Models.Products
{
    class TelephoneDeviceInfo : DeviceInfo
    {
        [DeviceRootDisplay("PHONE_NUMBER", Order = 40)]
        [ScannerDisplay(IsKeyVisible = false)]
        public string PhoneNumber
        {
            // The property keeps no field of its own: reads and writes go through
            // EConnectDeviceInformation.
            get => EConnectDeviceInformation.PhoneNumber;
            set => EConnectDeviceInformation.PhoneNumber = value;
        }

        public TelephoneDeviceInfo(ProductInfo productInfo) : base(productInfo)
        {
            // Only this constructor sets a fixed number. The full constructor leaves the number as
            // the base sets it.
            PhoneNumber = "+123 0123 456";
        }

        public TelephoneDeviceInfo(ProductInfo productInfo, string serial, System.Version fwV, System.Version hwV, IDevice leDevice, BleService bleService)
            : base(productInfo, serial, fwV, hwV, leDevice, bleService)
        {
        }
    }
}
