namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// A number whose bits are switched one by one; bit n is set when the n-th choice is on. The
    /// value, its range and its message layout are those of NumericControl.
    /// </summary>
    public class BitMaskControl : NumericControl
    {
    }
}
