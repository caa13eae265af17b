/*
 * Declares SL2 as an MX2Family product with a static numeric ID.
 */
namespace AlvoRia.Products
{
	public class SL2 : MX2Family
	{
		public static readonly int ID = 23;
	}
}
