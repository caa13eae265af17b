/*
 * Declares IPS as a product type that adds no members to Product.
 */
namespace AlvoRia.Products
{
	public class IPS : Product
	{
	}
}
