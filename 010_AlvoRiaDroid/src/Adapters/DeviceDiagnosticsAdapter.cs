/*
 * Maps each diagnostics item view model to a row type and each row type to the view holder that
 * draws it. GetViewTypeFromViewModel picks the enum value from the item's runtime type, and
 * GetCreateFunction turns that value into a factory that takes the parent view group. The two
 * switches must stay in step: a new item kind needs an enum member and a case in each, or the
 * unmatched switch throws.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.ViewHolders;
using AlvoRia.ViewModels.DeviceDiagnostics;
using AlvoRia.ViewModels.DeviceDiagnostics.Items;

namespace AlvoRia.Droid.Adapters
{
    /// <summary>
    /// Rows of the diagnostics list: headers, indicators, switches, actions, subgroups and
    /// networks; any other item type throws.
    /// </summary>
    public class DeviceDiagnosticsAdapter : RecyclerViewAdapter<IDiagnosticsItemViewModel, DeviceDiagnosticsAdapter.ItemTypes>
    {
        /// <summary>
        /// Member order sets the underlying numbers, from Header at 0 to Network at 6, so
        /// reordering changes them.
        /// </summary>
        public enum ItemTypes
        {
            Header,
            Switch,
            Action,
            BoolIndicator,
            Subgroup,
            TextIndicator,
            Network
        }

        public DeviceDiagnosticsAdapter(IEnumerable<IDiagnosticsItemViewModel> items) : base(items) { }

        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            // For example, a DiagnosticsTextIndicatorViewModel maps to TextIndicator, whose
            // factory builds a GenericIconTextViewHolder.
            return viewType switch
            {
                ItemTypes.Header => parent => new GenericHeaderViewHolder(parent),
                ItemTypes.Switch => parent => new GenericSwitchViewHolder(parent),
                ItemTypes.Action => parent => new DiagnosticsActionViewHolder(parent),
                ItemTypes.BoolIndicator => parent => new DiagnosticsBoolIndicatorViewHolder(parent),
                ItemTypes.Subgroup => parent => new DiagnosticsSubgroupViewHolder(parent),
                ItemTypes.TextIndicator => parent => new GenericIconTextViewHolder(parent),
                ItemTypes.Network => parent => new DiagnosticsNetworkViewHolder(parent),
                _ => throw new ArgumentException($"Value {viewType}", nameof(viewType))
            };
        }

        protected override ItemTypes GetViewTypeFromViewModel(IDiagnosticsItemViewModel viewModel)
        {
            // Type patterns also match derived types, and the first matching case wins. A null
            // item falls to the last arm, where GetType throws a NullReferenceException instead.
            return viewModel switch
            {
                DiagnosticsHeaderViewModel _ => ItemTypes.Header,
                DiagnosticsSwitchViewModel _ => ItemTypes.Switch,
                DiagnosticsActionViewModel _ => ItemTypes.Action,
                DiagnosticsBoolIndicatorViewModel _ => ItemTypes.BoolIndicator,
                DiagnosticsSubgroupViewModel _ => ItemTypes.Subgroup,
                DiagnosticsTextIndicatorViewModel _ => ItemTypes.TextIndicator,
                DiagnosticsNetworkViewModel _ => ItemTypes.Network,
                _ => throw new ArgumentOutOfRangeException($"{viewModel.GetType().Name} is not handled"),
            };
        }
    }
}
