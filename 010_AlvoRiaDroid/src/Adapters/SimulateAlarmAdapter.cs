/*
 * Feeds the simulatable alarm types to a RecyclerView through the shared base adapter, with a
 * single row type.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.ViewHolders;
using AlvoRia.ViewModels.DeviceAlarmSimulation;

namespace AlvoRia.Droid.Adapters
{
    /// <summary>
    /// The alarms that can be simulated, one row each.
    /// </summary>
    public class SimulateAlarmAdapter : RecyclerViewAdapter<AlarmTypeViewModel, SimulateAlarmAdapter.ItemTypes>
    {
        public enum ItemTypes
        {
            Item
        }

        public SimulateAlarmAdapter(IEnumerable<AlarmTypeViewModel> items) : base(items) { }

        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            // The requested type is ignored, because every row uses SimulateAlarmItemViewHolder.
            return parent => new SimulateAlarmItemViewHolder(parent);
        }
    }
}
