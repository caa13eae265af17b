/*
 * Product subtype that adds no members of its own.
 */
using AlvoRia.Products;

namespace AlvoRia.Models.Products.CONNECTableDemo
{
    public class ConnectableDemo : Product
    {
        public ConnectableDemo() : base()
        {
        }
    }
}
