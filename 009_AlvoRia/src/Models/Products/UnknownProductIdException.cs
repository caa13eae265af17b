/*
 * Thrown for an unrecognised product id, which goes into the message, for example "Product id 42",
 * and into ProductId.
 */
using System;

namespace AlvoRia.Models.Products
{
    public class UnknownProductIdException : Exception
    {
        public int ProductId { get; set; }

        public UnknownProductIdException(int productId) :
            base($"Product id {productId}")
        {
            ProductId = productId;
        }
    }
}
