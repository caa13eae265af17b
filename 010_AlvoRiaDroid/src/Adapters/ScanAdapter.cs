/*
 * Turns a mixed list of header and device view models into two row types. For each position the
 * base adapter asks GetViewTypeFromViewModel for the type, hands that type to GetCreateFunction to
 * build a matching holder, and then binds the item to it.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.ViewHolders;
using AlvoRia.ViewModels.Scan;

namespace AlvoRia.Droid.Adapters
{
    /// <summary>
    /// The scan list: a header above the units of each product, then the units' cards.
    /// </summary>
    public class ScanAdapter : RecyclerViewAdapter<object, ScanAdapter.ItemTypes>
    {
        public enum ItemTypes
        {
            Header,
            Device
        }

        public ScanAdapter(IEnumerable<object> items) : base(items) { }

        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            // Only an int outside the declared ItemTypes values can reach the throwing arm.
            return viewType switch
            {
                ItemTypes.Header => parent => new GenericHeaderViewHolder(parent),
                ItemTypes.Device => parent => new ScanDeviceViewHolder(parent),
                _ => throw new ArgumentException($"Value {viewType}", nameof(viewType))
            };
        }

        protected override ItemTypes GetViewTypeFromViewModel(object viewModel)
        {
            // The list may hold only HeaderViewModel and ScanDeviceViewModel objects; any other
            // object, or a null, falls to the last arm and throws.
            return viewModel switch
            {
                HeaderViewModel _ => ItemTypes.Header,
                ScanDeviceViewModel _ => ItemTypes.Device,
                _ => throw new ArgumentOutOfRangeException($"{viewModel.GetType().Name} is not handled"),
            };
        }
    }
}
