using System;
using System.Collections.ObjectModel;

namespace Mitano.Common
{
    /// <summary>
    /// A list that tells its listeners when items are added, one at a time or as a range.
    /// </summary>
    public class ListWithEvents<T> : Collection<T>
    {
        public event EventHandler<ListItemEventArgs> ItemAdded;
        public event EventHandler<ListRangeEventArgs> RangeAdded;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (ItemAdded != null)
                ItemAdded(this, new ListItemEventArgs(index));
        }
    }
}
