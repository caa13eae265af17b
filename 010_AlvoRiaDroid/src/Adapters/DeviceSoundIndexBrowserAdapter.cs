/*
 * Lists the folders and files of a sound index in one RecyclerView. GetViewTypeFromViewModel sorts
 * each entry into Folder or File, and GetCreateFunction builds the matching folder or file view
 * holder, so both kinds can be mixed in one list.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using ValviMex.IndexFilePicker.ViewModels;
using AlvoRia.Droid.ViewHolders;

namespace AlvoRia.Droid.Adapters
{
    public class DeviceSoundIndexBrowserAdapter : RecyclerViewAdapter<object, DeviceSoundIndexBrowserAdapter.ItemTypes>
    {
        public enum ItemTypes
        {
            Folder,
            File
        }

        public DeviceSoundIndexBrowserAdapter(IEnumerable<object> items) : base(items) { }

        protected override Func<ViewGroup, RecyclerView.ViewHolder> GetCreateFunction(ItemTypes viewType)
        {
            return viewType switch
            {
                ItemTypes.Folder => parent => new DeviceSoundIndexFolderViewHolder(parent),
                ItemTypes.File => parent => new DeviceSoundIndexFileViewHolder(parent),
                _ => throw new ArgumentException($"Value {viewType}", nameof(viewType))
            };
        }

        /// <summary>
        /// Only the two index-picker view model classes are accepted. Any other object, or null,
        /// reaches the throwing arm, so the list passed to the constructor must hold nothing else.
        /// </summary>
        protected override ItemTypes GetViewTypeFromViewModel(object viewModel)
        {
            return viewModel switch
            {
                FolderViewModel _ => ItemTypes.Folder,
                FileViewModel _ => ItemTypes.File,
                _ => throw new ArgumentOutOfRangeException($"{viewModel.GetType().Name} is not handled"),
            };
        }
    }
}
