namespace AlvoRia.Products
{
    /// <summary>
    /// Its device data, arriving through Product.SetDeviceInfo, is an FD1600DeviceInfo.
    /// </summary>
    public class FD1600 : Product
    {
        public new FD1600DeviceInfo DeviceInfo => (FD1600DeviceInfo)base.DeviceInfo;
    }
}
