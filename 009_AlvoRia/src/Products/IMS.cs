/*
 * Declares IMS as a product type with no members of its own.
 */
namespace AlvoRia.Products
{
	public class IMS : Product
	{
	}
}
