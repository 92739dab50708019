using System;

namespace Mitano.Common
{
    public class ListItemEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }

        public ListItemEventArgs(int ItemIndex)
        {
            this.ItemIndex = ItemIndex;
        }
    }

    public class ListRangeEventArgs : EventArgs
    {
        public int StartIndex { get; set; }
        public int Count { get; set; }

        public ListRangeEventArgs(int StartIndex, int Count)
        {
            this.StartIndex = StartIndex;
            this.Count = Count;
        }
    }
}
