/*
 * Shows storage items of a device configuration in a RecyclerView. GetViewTypeFromViewModel maps
 * each item object to a view type, and GetCreateFunction turns that type into a
 * ConfigStorageItemViewHolder. Only ConfigStorageItemViewModel items are accepted.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AlvoRia.Droid.ViewHolders;
using AndroidX.RecyclerView.Widget;
using AlvoRia.ViewModels.DeviceConfiguration;

namespace AlvoRia.Droid.Adapters
{
    class ConfigStorageAdapter : RecyclerViewAdapter<object, ConfigStorageAdapter.ItemTypes>
    {
        public enum ItemTypes
        {
            Item,
        }

        public ConfigStorageAdapter(IEnumerable<object> items) : base(items) { }

        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            return viewType switch
            {
                ItemTypes.Item => parent => new ConfigStorageItemViewHolder(parent),
                _ => throw new ArgumentException($"Value {viewType}", nameof(viewType))
            };
        }

        /// <summary>
        /// A null item also reaches the discard arm, because a type pattern never matches null.
        /// There viewModel.GetType() throws NullReferenceException before the
        /// ArgumentOutOfRangeException is built.
        /// </summary>
        protected override ItemTypes GetViewTypeFromViewModel(object viewModel)
        {
            return viewModel switch
            {
                ConfigStorageItemViewModel _ => ItemTypes.Item,
                _ => throw new ArgumentOutOfRangeException($"{viewModel.GetType().Name} is not handled"),
            };
        }
    }
}
