using AlvoRia.Models.Products;

namespace AlvoRia.Products
{
    public abstract class Product : IProduct
    {
        /// <summary>
        /// Null until SetDeviceInfo runs; nothing else in this class assigns it.
        /// </summary>
        public DeviceInfo DeviceInfo { get; private set; }
        public Product() { }
 
        /// <summary>
        /// Set device data from stored data.
        /// </summary>
        /// <param name="deviceInfo">The stored device data to set.</param>
        public virtual void SetDeviceInfo(DeviceInfo deviceInfo) => this.DeviceInfo = deviceInfo;
    }
}
