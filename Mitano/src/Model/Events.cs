using System;
using System.Threading;
using System.Collections.Generic;
using System.Xml.Serialization;
using Mitano.Common;

namespace Mitano.Model
{
    public class EventAlertEventArgs : EventArgs
    {
        public List<Event> Items { get; set; }
        public EventAlertEventArgs(List<Event> Items)
        {
            this.Items = Items;
        }
    }
    /// <summary>
    /// List of events that arms a one-shot timer for the earliest upcoming reminder and raises
    /// EventAlert with every event due at that moment.
    /// </summary>
    public class Events : List<Event>
    {
        DateTime nextAlert;
        EventAlertEventHandler eventAlert;
        public event EventAlertEventHandler EventAlert
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { eventAlert += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { eventAlert -= value; }
        }
        Timer timer;

        /// <summary>
        /// Picks the enabled events whose reminder time (start minus AlertMinutes) is the earliest
        /// still ahead; events sharing that time are batched together. With an empty list no timer
        /// is set.
        /// </summary>
        internal void getNextEvents()
        {
            List<Event> result = new List<Event>();

            //cancel current
            if (timer != null)
                timer.Dispose();

            nextAlert = DateTime.MaxValue;

            if (Count == 0)
                return;
            foreach (Event e in this)
            {
                DateTime minTime = DateTime.Now.AddMinutes(e.AlertMinutes);
                // Example: start 10:30 with AlertMinutes 15 gives a reminder at 10:15, and the
                // event counts only while its start is more than 15 minutes away.
                if (e.Enabled && e.StartTime.Ticks > minTime.Ticks && e.StartTime.AddMinutes(-e.AlertMinutes).Ticks <= nextAlert.Ticks)
                {
                    if (e.StartTime.AddMinutes(-e.AlertMinutes).Ticks < nextAlert.Ticks)
                        result.Clear();
                    result.Add(e);
                    nextAlert = e.StartTime.AddMinutes(-e.AlertMinutes);
                }
            }
            //nothing upcoming
            if (result.Count == 0)
                return;
            var ts = nextAlert.Subtract(DateTime.Now);
            // One extra second lets the callback run just after the reminder time, so the next
            // scan skips the events just raised. Period 0 means the timer fires once. A reminder
            // further off than the timer can wait is looked at again when it fires.
            timer = new Timer(OnTimerCallBack, result, (int)Math.Min(ts.TotalMilliseconds + 1000, int.MaxValue), 0);
        }

        public void OnTimerCallBack(Object state)
        {
            if(eventAlert != null && DateTime.Now >= nextAlert)
                eventAlert(this, new EventAlertEventArgs((List <Event>)state));
            // Re-arms for the next reminder after each alert.
            getNextEvents();
        }
    }
    
    public class Event : AppBase
    {
        [XmlAttribute]
        public bool Enabled { get; set; }
        [XmlAttribute]
        public string Title { get; set; }
        [XmlAttribute]
        public DateTime StartTime { get; set; }
        [XmlAttribute]
        public Int32 AlertMinutes { get; set; }
        [XmlAttribute]
        public Int32 NotifyWindowDuration { get; set; }

        [XmlIgnore]
        public string QuickAddText 
        {
            get
            {
                return "";
            }
            set
            {
                QuickAdd(value);
            }
        }

        /// <summary>
        /// Title keeps all words but the last two, and always at least the first word; splitting on
        /// space, comma and semicolon drops empty entries. Example: "Lunch with team 12 30" gives
        /// "Lunch with team", and a text with no words gives an empty title.
        /// </summary>
        public void QuickAdd(string Text)
        {
            string[] words = Text.Split(new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            StartTime = DateTime.Now;
            int maxwords = Math.Min(words.Length, Math.Max(1, (words.Length - 2)));
            Title = string.Join(" ", words, 0, maxwords);
        }

        public override AppBase CopyTo(AppBase Destination)
        {
            Event result = (Event)base.CopyTo(Destination);
            result.Enabled = Enabled;
            result.Title = Title;
            result.StartTime = StartTime;
            result.AlertMinutes = AlertMinutes;
            result.NotifyWindowDuration = NotifyWindowDuration;
            return result;
        }
    }
}
