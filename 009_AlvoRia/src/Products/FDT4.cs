/*
 * Declares FDT4 as an FDTx product with a static numeric ID.
 */
namespace AlvoRia.Products
{
	public class FDT4 : FDTx
	{
		public static readonly int ID = 47;
	}
}
