/*
 * Declares SL1 as an MX2Family product with a static numeric ID.
 */
namespace AlvoRia.Products
{
	public class SL1 : MX2Family
	{
		public static readonly int ID = 21;
	}
}
