/*
 * Base type that the FDT products and their Octans variants derive from.
 */
namespace AlvoRia.Products
{
	public class FDTx : Product
	{
	}
}
