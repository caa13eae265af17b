/*
 * Device information type extending TelephoneDeviceInfo with no members of its own; both
 * constructors forward their arguments unchanged to the matching base constructors.
 */
using Plugin.BLE.Abstractions.Contracts;
using AlvoRia.Models.BLE;
using AlvoRia.Models.Products;
using System;

namespace AlvoRia.Products
{
    internal class MX3PlusDeviceInfo : TelephoneDeviceInfo
    {
        public MX3PlusDeviceInfo(ProductInfo productInfo)
            : base(productInfo)
        {
        }

        public MX3PlusDeviceInfo(ProductInfo productInfo, string serial, Version fwV, Version hwV, IDevice leDevice, BleService bleService)
            : base(productInfo, serial, fwV, hwV, leDevice, bleService)
        {
        }
    }
}
