using System;
using System.Collections.Generic;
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

        private bool addingRange;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (!addingRange && ItemAdded != null)
                ItemAdded(this, new ListItemEventArgs(index));
        }

        public void AddRange(IEnumerable<T> Items)
        {
            int start = Count;
            addingRange = true;
            try
            {
                foreach (T item in Items)
                    Add(item);
            }
            finally
            {
                addingRange = false;
            }
            if (RangeAdded != null && Count > start)
                RangeAdded(this, new ListRangeEventArgs(start, Count - start));
        }
    }
}
