/*
 * Product subtype that only carries a static product identifier, 27.
 */
using AlvoRia.Products;

namespace AlvoRia.Models.Products.GL6
{
    public class GL6 : Product
    {
        public static readonly int ID = 27;

        public GL6() : base()
        {
        }
    }
}
