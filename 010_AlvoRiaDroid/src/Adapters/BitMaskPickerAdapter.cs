/*
 * Feeds bit-mask item view models to a RecyclerView. GetCreateFunction ignores the requested view
 * type, so every row, whatever its type, is built as a GenericSwitchViewHolder that shows the item
 * as an on/off switch.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.ViewHolders;
using AlvoRia.ViewModels.BitMaskPicker;
using System;
using System.Collections.Generic;

namespace AlvoRia.Droid.Adapters
{
    public class BitMaskPickerAdapter : RecyclerViewAdapter<BitMaskItemViewModel, BitMaskPickerAdapter.ItemTypes>
    {
        public enum ItemTypes
        {
            Bit
        }

        public BitMaskPickerAdapter(IEnumerable<BitMaskItemViewModel> items) : base(items) { }

        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            return parent => new GenericSwitchViewHolder(parent);
        }
    }
}
