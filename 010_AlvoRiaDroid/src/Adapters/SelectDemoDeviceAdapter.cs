/*
 * Lists demo products under category headers, using two row types resolved through the base
 * adapter. Header items get the generic header holder. Product items get an icon and text holder
 * whose tap handler is wired once, when the holder is created.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.ViewHolders;
using AlvoRia.ViewModels;
using AlvoRia.ViewModels.Scan;

namespace AlvoRia.Droid.Adapters
{
    /// <summary>
    /// The demo list: a header per category, then its products as icon and text rows; tapping a
    /// product row passes its view model to the view model's OnClick.
    /// </summary>
    public class SelectDemoDeviceAdapter : RecyclerViewAdapter<object, SelectDemoDeviceAdapter.ItemTypes>
    {
        public enum ItemTypes
        {
            Header,
            Device
        }

        public SelectDemoDeviceAdapter(IEnumerable<object> items) : base(items) { }

        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            return viewType switch
            {
                ItemTypes.Header => parent => new GenericHeaderViewHolder(parent),
                ItemTypes.Device => parent =>
                {
                    var holder = new GenericIconTextViewHolder(parent);
                    // The handler reads holder.ViewModel when the tap happens, not when the holder
                    // is built, so it acts on whatever item the holder shows at that moment. The
                    // item is passed to its own OnClick. The cast holds because only
                    // DemoDeviceItemViewModel items are given the Device type.
                    holder.ItemView.Click += (sender, e) => ((DemoDeviceItemViewModel)holder.ViewModel).OnClick(holder.ViewModel);
                    return holder;
                },
                _ => throw new ArgumentException($"Value {viewType}", nameof(viewType))
            };
        }

        protected override ItemTypes GetViewTypeFromViewModel(object viewModel)
        {
            // Any object other than a HeaderViewModel or DemoDeviceItemViewModel, and any null,
            // throws here.
            return viewModel switch
            {
                HeaderViewModel _ => ItemTypes.Header,
                DemoDeviceItemViewModel _ => ItemTypes.Device,
                _ => throw new ArgumentOutOfRangeException($"{viewModel.GetType().Name} is not handled"),
            };
        }
    }
}
