/*
 * Product subtype that only carries a static product identifier, 43.
 */
using AlvoRia.Products;

namespace AlvoRia.Models.Products.GL6
{
    public class GL1 : Product
    {
        public static readonly int ID = 43;

        public GL1() : base()
        {
        }
    }
}
