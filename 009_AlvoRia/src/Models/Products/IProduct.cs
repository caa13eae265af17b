namespace AlvoRia.Models.Products
{
    /// <summary>
    /// A product of the catalogue, holding the data of the device it stands for once one is known.
    /// </summary>
    public interface IProduct
    {
        DeviceInfo DeviceInfo { get; }

        void SetDeviceInfo(DeviceInfo deviceInfo);
    }
}
