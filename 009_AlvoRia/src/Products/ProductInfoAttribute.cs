using System;
using AlvoRia.Models.Products;

namespace AlvoRia
{
    /// <summary>
    /// One entry of the product catalogue, declared on the assembly that holds the product class.
    /// A suppressed product is left out everywhere.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ProductInfoAttribute : Attribute
    {
        public ProductInfo ProductInfo { get; }
        public Type ProductType => ProductInfo.ProductType;
        public bool HasOnlyUSBSupport => ProductInfo.HasOnlyUSBSupport;
        public bool IsSuppressed { get; set; }

        public ProductInfoAttribute(int id, Type productType, Type deviceInfoType, string name, string deviceFirmwareName, string articleNumber, string icon, int minHw, int maxHw, bool hasSoundFileSupport, bool hasOnlyUSBSupport, Category category)
        {
            ProductInfo = new ProductInfo(id, productType, deviceInfoType, name, deviceFirmwareName, articleNumber, icon, minHw, maxHw, hasSoundFileSupport, hasOnlyUSBSupport, category);
        }
    }
}
