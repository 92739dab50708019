/*
 * Builds a tree of ExpandableObject nodes under Data, beside the raw Entry, for showing the
 * parent's Google event. It has one Times child per When, labelled by its start and end, with a
 * child per reminder giving days, hours, minutes and method. Participants holds one child per
 * email with its attendee status below it, and ExtendedProperties holds one child per property
 * name with its value below.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Google.GData.Calendar;
using Google.GData.Client;
using Google.GData.Extensions;
using Mitano.Common;

namespace Mitano.Model
{
    /// <summary>
    /// Exposes the Google entry to a property grid, with its times, participants and extended
    /// properties expanded as children.
    /// </summary>
    public class GoogleData
    {
        private CalendarItemGoogle parent;

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public EventEntry Entry { get { return this.parent.Entry; } }

        public ExpandableObject Data { get; set; }

        public GoogleData(CalendarItemGoogle Parent)
        {
            this.parent = Parent;
            // Any exception stops the build and is swallowed, so Data keeps the nodes added so
            // far, or stays null if its own construction failed.
            try
            {
                this.Data = new ExpandableObject(this);
                ExpandableObject times = this.Data.AddChild("Times");
                foreach (When when in this.Entry.Times)
                {
                    ExpandableObject time = times.AddChild(string.Format("{0} - {1}", when.StartTime, when.EndTime));
                    foreach (Reminder reminder in when.Reminders)
                        time.AddChild(string.Format("{0}d {1}h {2}m {3}", reminder.Days, reminder.Hours, reminder.Minutes, reminder.Method));
                }
                ExpandableObject participants = this.Data.AddChild("Participants");
                foreach (Who who in this.Entry.Participants)
                    participants.AddChild(who.Email).AddChild(who.Attendee_Status == null ? "" : who.Attendee_Status.Value);
                ExpandableObject properties = this.Data.AddChild("ExtendedProperties");
                foreach (IExtensionElementFactory element in this.Entry.ExtensionElements)
                    if (element is ExtendedProperty)
                        properties.AddChild(((ExtendedProperty)element).Name).AddChild(((ExtendedProperty)element).Value);
            }
            catch
            {
            }
        }
    }
}
