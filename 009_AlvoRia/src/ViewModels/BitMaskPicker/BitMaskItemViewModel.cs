using System;
using AlvoRia.ViewModels.Controls;

namespace AlvoRia.ViewModels.BitMaskPicker
{
    /// <summary>
    /// One bit of a bit mask as a switch row; the row is labelled with the bit's number, counted
    /// from 1.
    /// </summary>
    public class BitMaskItemViewModel : ISwitchViewModel
    {
        public int Bit { get; }

        public string Text => (Bit + 1).ToString();

        public string Icon => null;

        public bool Value { get; set; }

        public BitMaskItemViewModel(int bit, bool value)
        {
            Bit = bit;
            Value = value;
        }
    }
}
