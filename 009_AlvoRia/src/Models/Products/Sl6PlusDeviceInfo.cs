/*
 * Device info for SL6Plus units with no members of its own. Both constructors pass their arguments
 * straight to TelephoneDeviceInfo, so the class inherits its phone number.
 */
using Plugin.BLE.Abstractions.Contracts;
using AlvoRia.Models.BLE;

namespace AlvoRia.Models.Products
{
    class SL6PlusDeviceInfo : TelephoneDeviceInfo
    {
        public SL6PlusDeviceInfo(ProductInfo productInfo) : base(productInfo)
        {
        }

        public SL6PlusDeviceInfo(ProductInfo productInfo, string serial, System.Version fwV, System.Version hwV, IDevice leDevice, BleService bleService)
            : base(productInfo, serial, fwV, hwV, leDevice, bleService)
        {
        }
    }
}
