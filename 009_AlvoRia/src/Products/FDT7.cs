/*
 * Declares FDT7 as an FDTx product with a static numeric ID.
 */
namespace AlvoRia.Products
{
	public class FDT7 : FDTx
	{
		public static readonly int ID = 49;
	}
}
