/*
 * Renders the mixed rows of a device configuration screen: groups, search results and typed
 * parameter rows. GetViewTypeFromViewModel picks an ItemTypes value from each item's runtime
 * class, and GetCreateFunction turns that value into the matching view holder. Both switches must
 * stay in step with the enum. An enum value with no create arm throws ArgumentException, and an
 * item class with no type arm throws ArgumentOutOfRangeException when the row is bound.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AlvoRia.Droid.ViewHolders;
using AlvoRia.ViewModels.DeviceConfiguration;
using AlvoRia.ViewModels.DeviceConfiguration.ConfigListElements;
using System;
using System.Collections.Generic;

namespace AlvoRia.Droid.Adapters
{
    public class DeviceConfigAdapter : RecyclerViewAdapter<object, DeviceConfigAdapter.ItemTypes>
    {
        public enum ItemTypes
        {
            /// <summary>
            /// A saved search query, listed by the search screen before a query is typed.
            /// </summary>
            ItemSearch,
            ItemGroup,
            StringValueParam,
            SelectValueParam,
            BitMaskValueParam,
            BoolValueParam,
            SoundValueParam,
            ColorPickerParam
        }

        public DeviceConfigAdapter(IEnumerable<object> items) : base(items) { }

        /// <summary>
        /// Bit-mask, select and string parameters share ConfigStringViewHolder, so these three
        /// types differ only in how the base adapter counts them as view types. The discard arm
        /// catches integers cast to ItemTypes that have no named value.
        /// </summary>
        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            return viewType switch
            {
                ItemTypes.BitMaskValueParam => parent => new ConfigStringViewHolder(parent),
                ItemTypes.BoolValueParam => parent => new ConfigSwitchViewHolder(parent),
                ItemTypes.ColorPickerParam => parent => new ConfigColorViewHolder(parent),
                ItemTypes.ItemGroup => parent => new ConfigGroupViewHolder(parent),
                ItemTypes.ItemSearch => parent => new ConfigSearchViewHolder(parent),
                ItemTypes.SelectValueParam => parent => new ConfigStringViewHolder(parent),
                ItemTypes.SoundValueParam => parent => new ConfigSoundViewHolder(parent),
                ItemTypes.StringValueParam => parent => new ConfigStringViewHolder(parent),
                _ => throw new ArgumentException($"Value {viewType}", nameof(viewType))
            };
        }

        /// <summary>
        /// Arms are tried from top to bottom, so an object that matches two patterns gets the
        /// earlier type. A null item falls through to the discard arm, where GetType() throws
        /// NullReferenceException.
        /// </summary>
        protected override ItemTypes GetViewTypeFromViewModel(object viewModel)
        {
            return viewModel switch
            {
                BitMaskValueParamViewModel _ => ItemTypes.BitMaskValueParam,
                BoolValueParamViewModel _ => ItemTypes.BoolValueParam,
                ColorPickerParamViewModel _ => ItemTypes.ColorPickerParam,
                ItemGroupViewModel _ => ItemTypes.ItemGroup,
                DeviceConfigSearchItemViewModel _ => ItemTypes.ItemSearch,
                SelectValueParamViewModel _ => ItemTypes.SelectValueParam,
                SoundValueParamViewModel _ => ItemTypes.SoundValueParam,
                StringValueParamViewModel _ => ItemTypes.StringValueParam,
                _ => throw new ArgumentOutOfRangeException($"{viewModel.GetType().Name} is not handled"),
            };
        }
    }
}
