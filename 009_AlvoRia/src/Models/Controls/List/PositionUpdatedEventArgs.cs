using System;

namespace AlvoRia.Models.Controls.List
{
    /// <summary>
    /// Tells a list view that the item at Position was added, updated or removed.
    /// </summary>
    public class PositionUpdatedEventArgs : EventArgs
    {
        public enum ItemChange
        {
            Added,
            Updated,
            Removed
        }

        public int Position { get; }
        public ItemChange Change { get; }

        public PositionUpdatedEventArgs(int position, ItemChange change)
        {
            Position = position;
            Change = change;
        }
    }
}
