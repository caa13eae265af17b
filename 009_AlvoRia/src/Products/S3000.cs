/*
 * Declares the S3000 product type, with no members beyond Product.
 */
using AlvoRia.Services.DeviceFeatures;
using AlvoRia.Products;

namespace AlvoRia.Products
{
    public class S3000 : Product
    {
        public S3000()
        { }
    }
}
