/*
 * Feeds a list of key/value view models to a RecyclerView through the shared RecyclerViewAdapter
 * base. The only view type produces a read-only key/value row, so the adapter shows account
 * details without letting the user edit them.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AlvoRia.Droid.ViewHolders;
using AndroidX.RecyclerView.Widget;
using AlvoRia.ViewModels;

namespace AlvoRia.Droid.Adapters
{
    public class AccountAdapter : RecyclerViewAdapter<KeyValueViewModel, AccountAdapter.ItemTypes>
    {

        public enum ItemTypes
        {
            KeyValue
        }

        public AccountAdapter(IEnumerable<KeyValueViewModel> items) : base(items) {}

        /// <summary>
        /// The requested view type is ignored, so any type produces a
        /// GenericKeyValueReadonlyViewHolder.
        /// </summary>
        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            return parent => new GenericKeyValueReadonlyViewHolder(parent);
        }
    }
}
