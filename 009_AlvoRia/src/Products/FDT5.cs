/*
 * Declares FDT5 as an FDTx product with a static numeric ID.
 */
namespace AlvoRia.Products
{
	public class FDT5 : FDTx
	{
		public static readonly int ID = 45;
	}
}
