/*
 * Two comparers for sorting calendar items, plus the options object passed to entry loading.
 */
using System;

namespace Mitano.Model
{
    public class CalendarItemNameComparer : System.Collections.Generic.IComparer<CalendarItem>
    {
        public int Compare(CalendarItem x, CalendarItem y)
        {
            int c;
            // Negating the DateTime comparison sorts later FirstDate values first; equal dates
            // fall back to Title.
            c = -x.FirstDate.CompareTo(y.FirstDate);
            if (c == 0)
                c = x.Title.CompareTo(y.Title);
            return c;
        }
    }

    public class CalendarItemIdComparer : System.Collections.Generic.IComparer<CalendarItem>
    {
        public int Compare(CalendarItem x, CalendarItem y)
        {
            int c;
            // Same newest-first date order, with ties broken by Id instead of Title.
            c = -x.FirstDate.CompareTo(y.FirstDate);
            if (c == 0)
                c = x.Id.CompareTo(y.Id);
            return c;
        }
    }

    public class ItemOptions
    {
        /// <summary>
        /// SyncInvitees is set here and can also be changed through the public setter.
        /// </summary>
        public ItemOptions(bool SyncInvitees)
        {
            this.SyncInvitees = SyncInvitees;
        }

        #region Properties
        public bool SyncInvitees
        {
            get;
            set;
        }
        #endregion
    }
}
