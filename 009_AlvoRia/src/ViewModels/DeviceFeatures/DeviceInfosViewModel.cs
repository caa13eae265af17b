/*
 * Turns a device's root display properties into localized key and value rows, keeping only those
 * meant for the current product.
 */
using ValviMex.Localization;
using AlvoRia.Models.Products;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvoRia.ViewModels.DeviceFeatures
{
    [Obsolete("Sets Z-Index wrong after SL4 update")]
    public class DeviceInfosViewModel
    {
        private readonly DeviceInfo deviceInfo;
        private readonly ILocalizer localizer;

        /// <summary>
        /// Recomputed on each get and lazily on each enumeration; a null ShowForProductIDS shows
        /// the row for every product, otherwise the product id must be in the list, and the value
        /// is localized only when LocalizeValue is set.
        /// </summary>
        public IEnumerable<KeyValueViewModel> DeviceInfoAttributes => deviceInfo.GetDeviceRootDisplayProperties()
                .Where(item => item.ShowForProductIDS == null || item.ShowForProductIDS.Contains(deviceInfo.ProductInfo.Id))
                .Select(prop => new KeyValueViewModel()
                {
                    Key = localizer[prop.Key],
                    IsKeyVisible = prop.IsKeyVisible,
                    Value = prop.LocalizeValue ? localizer[prop.Value] : prop.Value
                });

        public DeviceInfosViewModel(DeviceInfo deviceInfo, ILocalizer localizer)
        {
            this.deviceInfo = deviceInfo;
            this.localizer = localizer;
        }
    }
}
