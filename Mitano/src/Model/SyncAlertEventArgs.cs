/*
 * Carries to SyncAlert handlers the calendar items now due for notice and the notify-window
 * duration, both passed in by Sync's timer callback.
 */
using System;
using System.Collections.Generic;

namespace Mitano.Model
{
    public class SyncAlertEventArgs : EventArgs
    {
        public List<CalendarItem> Items { get; set; }
        public int Duration { get; set; }

        public SyncAlertEventArgs(List<CalendarItem> Items, int Duration)
        {
            this.Items = Items;
            this.Duration = Duration;
        }
    }
}
