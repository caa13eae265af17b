using System;

namespace AlvoRia.Models.Products
{
    /// <summary>
    /// Shows a device property on the device's root screen under the localization key Value.
    /// Repeated with other ShowForProductId values, it widens the products that show it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DeviceRootDisplayAttribute : Attribute
    {
        public string Value { get; }
        public int Order { get; set; }
        /// <summary>
        /// Zero shows it for every product.
        /// </summary>
        public int ShowForProductId { get; set; }
        public bool LocalizeValue { get; set; }

        public DeviceRootDisplayAttribute(string value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Shows a device property in the scan list.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ScannerDisplayAttribute : Attribute
    {
        public bool IsKeyVisible { get; set; } = true;
    }
}
