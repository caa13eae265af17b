namespace AlvoRia.Products
{
    /// <summary>
    /// No members of its own; device data arrives through Product.SetDeviceInfo.
    /// </summary>
    public class FD1600 : Product
    {
    }
}
