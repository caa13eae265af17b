/*
 * Abstract base for MX2, SL1 and SL2; its protected constructor does nothing.
 */
namespace AlvoRia.Products
{
	public abstract class MX2Family : Product
	{
		protected MX2Family()
		{
		}
	}
}
