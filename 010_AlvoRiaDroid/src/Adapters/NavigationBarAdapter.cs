/*
 * Binds navigation bar item view models to a RecyclerView. GetCreateFunction ignores the requested
 * type, so every item, whatever its type, is drawn as an ActionViewHolder.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.ViewHolders;
using AlvoRia.ViewModels.NavigationBar;
using System;
using System.Collections.Generic;

namespace AlvoRia.Droid.Adapters
{
    public class NavigationBarAdapter : RecyclerViewAdapter<NavigationBarItemViewModel, NavigationBarAdapter.ItemTypes>
    {

        public enum ItemTypes
        {
            Action
        }

        public NavigationBarAdapter(IEnumerable<NavigationBarItemViewModel> items): base(items) { }

        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            return parent => new ActionViewHolder(parent);
        }
    }
}
