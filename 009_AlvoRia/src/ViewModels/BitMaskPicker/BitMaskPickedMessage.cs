namespace AlvoRia.ViewModels.BitMaskPicker
{
    /// <summary>
    /// The bit mask the user confirmed in the bit mask picker.
    /// </summary>
    public class BitMaskPickedMessage
    {
        public ulong Value { get; }

        public BitMaskPickedMessage(ulong value)
        {
            Value = value;
        }
    }
}
