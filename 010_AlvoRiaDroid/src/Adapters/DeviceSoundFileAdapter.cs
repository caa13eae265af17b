/*
 * Feeds the stored sound files to a RecyclerView through the shared base adapter, which reads the
 * given collection afresh on every count and bind.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.ViewHolders;
using AlvoRia.ViewModels.DeviceSoundFiles;

namespace AlvoRia.Droid.Adapters
{
    /// <summary>
    /// The stored sound files, one row each.
    /// </summary>
    public class DeviceSoundFileAdapter : RecyclerViewAdapter<DeviceSoundFileItemViewModel, DeviceSoundFileAdapter.ItemTypes>
    {
        public enum ItemTypes
        {
            Item
        }

        public DeviceSoundFileAdapter(IEnumerable<DeviceSoundFileItemViewModel> items) : base(items) { }

        /// <summary>
        /// With a single row type the requested type is ignored, and every new row gets a
        /// DeviceSoundFileViewHolder.
        /// </summary>
        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            return parent => new DeviceSoundFileViewHolder(parent);
        }
    }
}
