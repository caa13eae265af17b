using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.ViewHolders;

namespace AlvoRia.Droid.Adapters
{
    /// <summary>
    /// Adapter over a list of view models. Each item's row type (a TItemTypes value) comes from
    /// GetViewTypeFromViewModel, its view holder from GetCreateFunction, and binding hands the
    /// item to the holder. The items are read on every call, so a live collection needs only the
    /// Notify calls.
    /// </summary>
    public abstract class RecyclerViewAdapter<TItem, TItemTypes> : RecyclerView.Adapter
        where TItemTypes : struct, Enum
    {
        public IEnumerable<TItem> items;

        protected RecyclerViewAdapter(IEnumerable<TItem> items)
        {
            this.items = items;
        }

        public override int ItemCount => items.Count();

        /// <summary>
        /// By default every item has the first row type.
        /// </summary>
        protected virtual TItemTypes GetViewTypeFromViewModel(TItem viewModel) => default;

        protected abstract Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(TItemTypes viewType);

        public override int GetItemViewType(int position)
        {
            return Convert.ToInt32(GetViewTypeFromViewModel(items.ElementAt(position)));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return GetCreateFunction((TItemTypes)Enum.ToObject(typeof(TItemTypes), viewType))(parent);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((RecyclerViewViewHolder)holder).BindViewModel(items.ElementAt(position));
        }
    }
}
