/*
 * Orders EventTime values by start time, and by end time when two events start at the same moment.
 */
using System;
using System.Collections.Generic;

namespace Mitano.Model
    {
    public class EventTimeComparer : IComparer<EventTime>
        {
        public int Compare(EventTime x, EventTime y)
            {
            int by = x.StartTime.CompareTo(y.StartTime);
            return by != 0 ? by : x.EndTime.CompareTo(y.EndTime);
            }
        }
    }
