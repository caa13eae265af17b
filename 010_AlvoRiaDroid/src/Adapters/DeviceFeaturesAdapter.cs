using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.ViewHolders;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Adapters
{
    /// <summary>
    /// The feature tiles of a connected unit; every item uses the same view holder.
    /// </summary>
    public class DeviceFeaturesAdapter : RecyclerViewAdapter<DeviceFeatureItemViewModel, DeviceFeaturesAdapter.ItemTypes>
    {
        public enum ItemTypes
        {
            Feature
        }

        public DeviceFeaturesAdapter(IEnumerable<DeviceFeatureItemViewModel> items) : base(items) { }

        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            return parent => new DeviceFeatureViewHolder(parent);
        }
    }
}
