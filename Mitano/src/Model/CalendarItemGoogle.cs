/*
 * Wraps a Google Calendar EventEntry as a CalendarItem and translates between the two in both
 * directions. The loading constructor copies the entry's fields into the item through
 * getProperties. It keeps only times whose start lies within the requested period and remembers
 * the recurrence rule it read. Save writes item fields back into the same entry only when the item
 * is dirty. It rebuilds times, reminders, recurrence and participants only when they differ from
 * what the entry already holds. The sync id and owner flag travel as extended properties on the
 * entry, and the conversion helpers map between the Google schema URIs and the program's status
 * enums.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Google.GData.Calendar;
using Google.GData.Client;
using Google.GData.Extensions;
using Mitano.Common;
using Mitano.Model;

namespace Mitano.Model {
    public class CalendarItemGoogle : CalendarItem {
        private static Loggers log = LogManager.GetLoggers();

        private ItemOptions options;
        /// <summary>
        /// The period the entry was loaded for. Save removes only times starting inside it, so
        /// occurrences outside it survive a rebuild. With the default full range, every time counts
        /// as inside.
        /// </summary>
        private DateTime periodFrom = DateTime.MinValue, periodTo = DateTime.MaxValue;
        /// <summary>
        /// The recurrence rule as read from the entry or as last written by Save. recurrenceChanged
        /// compares the current rule against it.
        /// </summary>
        private RecurInfo readRecurInfo;

        #region Accessors
        /// <summary>
        /// Typed view of the entry field held by the base class, hidden from property browsing. The
        /// cast throws if that field holds something other than an EventEntry.
        /// </summary>
        [Browsable(false)]
        public EventEntry Entry { get { return (EventEntry) entry; } }
        #endregion Accessors

        #region Constructors
        /// <summary>
        /// A new item gets a fresh empty EventEntry and is flagged as inserting, so its first Save
        /// gives it a new GUID as Uid.
        /// </summary>
        public CalendarItemGoogle() : base()
        {
            entry = new EventEntry();
            IsInserting = true;
        }

        /// <summary>
        /// Chains to the default constructor, so a blank EventEntry is created first and then
        /// replaced by the given one. readRecurInfo is taken after getProperties has set RecurInfo,
        /// so recurrenceChanged reports false until the rule is replaced.
        /// </summary>
        public CalendarItemGoogle(EventEntry Entry, ItemOptions Options, DateTime PeriodFrom, DateTime PeriodTo)
            : this() {
            this.isLoading = true;
            this.entry = Entry;
            this.IsInserting = false;
            this.options = Options;
            this.periodFrom = PeriodFrom;
            this.periodTo = PeriodTo;
            this.getProperties(PeriodFrom, PeriodTo);
            this.readRecurInfo = this.RecurInfo;
            this.isLoading = false;
        }
        #endregion Constructors

        #region Overrides
        protected override object GetData() { return new GoogleData(this); }
        #endregion Overrides

        #region Methods
        /// <summary>
        /// Writes item state into the wrapped entry in a fixed order: sync properties, title,
        /// status, content and location, then times, reminders and recurrence, then participants.
        /// It ends by clearing the dirty flag. It returns immediately when nothing is dirty.
        /// </summary>
        public override void Save() {
            log.Write();
            if (!this.IsDirty)
                return;
            base.Save();
            log.Write();
            // See http://code.google.com/apis/gdata/calendar.html#gdEventPropSync
            this.Entry.SyncEvent = new GCalSyncEvent("true"); // mark as sync event so no SendEmail
            // Only a new item gets a fresh Uid. A loaded entry keeps its Uid, which getProperties
            // has already read into Ref.
            if (this.IsInserting)
                this.Entry.Uid = new GCalUid(Guid.NewGuid().ToString());

            // An empty Id writes nothing, so any sync id property already on the entry stays as it
            // was.
            if (this.Id != Guid.Empty)
                this.setProperty(CalendarItem.SyncIdName, this.Id.ToString());
            // An owner flag written before is overwritten when the item is no longer owned.
            if (this.IsOwner || this.getExtensionProperty(this.Entry, CalendarItem.SyncIsOwnerName) != null)
                this.setProperty(CalendarItem.SyncIsOwnerName, this.IsOwner.ToString());

            log.Write();
            this.Entry.Title.Text = this.Title;
            // None is written as a null status element, because toEventStatus would give an empty
            // string for it.
            if (this.Status == ItemStatus.None)
                this.Entry.Status = null;
            else
                this.Entry.Status = new EventEntry.EventStatus(this.toEventStatus(this.Status));
            this.Entry.Content.Content = this.Content;

            log.Write();
            // The count test comes first, so index 0 is read only when exactly one location
            // exists. Two locations, or none, are always replaced by the single current location,
            // even if one of them already matches.
            if (this.Entry.Locations.Count != 1 || this.Entry.Locations[0].ValueString != this.Location) {
                Where loc = new Where();
                loc.ValueString = this.Location;
                this.Entry.Locations.Clear();
                this.Entry.Locations.Add(loc);
            }

            log.Write();
            // Times, reminders and recurrence are rebuilt only when any start or end differs by
            // position, or the rule is not the one the entry holds. Times outside the period
            // the entry was read for are kept. Each reminder is added to both its time and the
            // entry-wide list, which is cleared first.
            if (anyTimeChanged(this.Entry.Times, this.EventTimes) || recurrenceChanged()) {
                // Walks backward so RemoveAt does not shift indexes still to be visited. Both
                // period bounds are inclusive.
                for (int t = this.Entry.Times.Count - 1; t >= 0; t--)
                    if (this.Entry.Times[t].StartTime >= periodFrom && this.Entry.Times[t].StartTime <= periodTo)
                        this.Entry.Times.RemoveAt(t);
                this.Entry.Reminders.Clear();
                foreach (EventTime eventTime in this.EventTimes) {
                    When time = new When();
                    time.StartTime = eventTime.StartTime;
                    time.EndTime = eventTime.EndTime;
                    this.Entry.Times.Add(time);
                    foreach (Alert alert in eventTime.Alerts) {
                        Reminder reminder = new Reminder();
                        reminder.Minutes = alert.Minutes;
                        reminder.Hours = alert.Hours;
                        reminder.Days = alert.Days;
                        reminder.Method = toReminderMethod(alert.Method);
                        time.Reminders.Add(reminder);
                        this.Entry.Reminders.Add(reminder);
                    }
                }
                log.Write();
                // A repeating item with a rule writes a new Recurrence, and an item with no rule
                // clears it. A non-repeating item that still has a rule leaves the entry's
                // recurrence as it was.
                if (this.IsRepeating && this.RecurInfo != null) {
                    Recurrence rr = new Recurrence();
                    rr.Value = this.RecurInfo.Value;
                    this.Entry.Recurrence = rr;
                }
                else if (this.RecurInfo == null)
                    this.Entry.Recurrence = null;
                // Records the rule just written, so the next Save sees no recurrence change unless
                // the rule is replaced again.
                this.readRecurInfo = this.RecurInfo;
            }

            log.Write();
            // Participants are rebuilt as a whole when any of them differs by position. A change
            // to a single flag therefore rewrites every Who element.
            if (anyInviteeChanged(this.Entry.Participants, this.Invitees)) {
                this.Entry.Participants.Clear();
                foreach (Invitee invitee in this.Invitees) {
                    Who who = new Who();
                    who.Email = invitee.Email;
                    who.Attendee_Type = new Who.AttendeeType();
                    // The optional and organizer URIs written here are the same ones toIsOptional
                    // and toIsOrganiser test when the entry is read back.
                    who.Attendee_Type.Value = invitee.IsOptional ? "http://schemas.google.com/g/2005#event.optional" : "http://schemas.google.com/g/2005#event.required";
                    // InviteeStatus.None becomes a null status, so no status element is written
                    // for that invitee.
                    who.Attendee_Status = this.toAttendeeStatus(invitee.Status);
                    who.Rel = invitee.IsOrganiser ? "http://schemas.google.com/g/2005#event.organizer" : "http://schemas.google.com/g/2005#event.attendee";
                    this.Entry.Participants.Add(who);
                }
            }

            log.Write();
            // Clearing the flag makes a repeated Save without further edits return at once.
            this.Dirty(false);
        }

        /// <summary>
        /// Builds short debug text from the entry, and each part that is missing is left out. For
        /// example, a title Lunch with a confirmed status gives "Title=Lunch Status=" followed by
        /// the status URI and a trailing space.
        /// </summary>
        public string EntryToString() {
            StringBuilder sb = new StringBuilder();
            if (this.Entry.Title != null)
                this.append(sb, "Title", this.Entry.Title.Text);
            if (this.Entry.Status != null)
                this.append(sb, "Status", this.Entry.Status.Value.ToString());
            return sb.ToString();
        }

        private void append(StringBuilder sb, string name, string value) {
            sb.AppendFormat("{0}={1} ", name, value);
        }

        /// <summary>
        /// Compares by index; it relies on both lists being in the same order, otherwise an
        /// unchanged set still reports a change. A time whose number of alerts changed counts too.
        /// </summary>
        private bool anyTimeChanged(ExtensionCollection<When> when, List<EventTime> eventTimes) {
            if (when.Count != eventTimes.Count)
                return true;
            for (int index = 0; index < eventTimes.Count; index++) {
                // Start, end and alert count are compared, but not the alert contents. Changing
                // only one alert's minutes is therefore not detected here.
                if (when[index].StartTime.Equals(eventTimes[index].StartTime) && when[index].EndTime.Equals(eventTimes[index].EndTime) && when[index].Reminders.Count == eventTimes[index].Alerts.Count)
                    continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the item's rule is no longer the one read from or last saved to the entry:
        /// another rule, or none.
        /// </summary>
        private bool recurrenceChanged() {
            return this.RecurInfo != this.readRecurInfo;
        }

        /// <summary>
        /// Compares by position, and any count, email, status, optional or organiser difference
        /// reports a change. The email comparison is case-sensitive.
        /// </summary>
        private bool anyInviteeChanged(ExtensionCollection<Who> participants, List<Invitee> invitees) {
            if (participants.Count != invitees.Count)
                return true;

            for (int index = 0; index < invitees.Count; index++) {
                Who p = participants[index];
                Invitee i = invitees[index];

                if (!p.Email.Equals(i.Email))
                    return true;
                if (i.Status != this.toInviteeStatus(p.Attendee_Status))
                    return true;
                if (i.IsOptional != this.toIsOptional(p))
                    return true;
                if (i.IsOrganiser != this.toIsOrganiser(p))
                    return true;
            }
            return false;
        }
        
        private string statusToString(EventEntry.EventStatus eventStatus) {
            if (eventStatus == null)
                return "null";
            return eventStatus.Value;
        }

        /// <summary>
        /// Removes every extended property with this name, looping because getExtensionProperty
        /// returns one match at a time. It then adds a single property with the new value, so the
        /// entry ends with exactly one.
        /// </summary>
        private void setProperty(string name, string value) {
            ExtendedProperty prop = this.getExtensionProperty(this.Entry, name);
            while (prop != null) {
                this.Entry.ExtensionElements.Remove(prop);
                prop = this.getExtensionProperty(this.Entry, name);
            }
            prop = new ExtendedProperty();
            prop.Name = name;
            prop.Value = value;
            this.Entry.ExtensionElements.Add(prop);
        }

        /// <summary>
        /// Copies entry fields straight into the backing fields rather than through setters, then
        /// sorts times and invitees and clears the dirty flag. Only times whose start lies within
        /// the period become EventTimes.
        /// </summary>
        private void getProperties(DateTime PeriodFrom, DateTime PeriodTo) {
            // Unique Identifier
            this.Ref = this.Entry.Uid.Value;

            // The sync id and owner flag come from extended properties written by Save. An absent
            // one reads as empty and leaves the field unchanged.
            string propValue = this.getExtensionPropertyValue(this.Entry, CalendarItem.SyncIdName);
            if (!string.IsNullOrEmpty(propValue))
                this.SetId(propValue);
            propValue = this.getExtensionPropertyValue(this.Entry, CalendarItem.SyncIsOwnerName);
            // A value that does not parse sets isOwner to false, as TryParse does on failure.
            if (!string.IsNullOrEmpty(propValue))
                Boolean.TryParse(propValue, out this.isOwner);

            // Title (summary)
            if (this.Entry.Title != null)
                this.title = this.Entry.Title.Text.Trim();

            // Status (of an event or an invitee?)
            this.status = this.toItemStatus(this.Entry.Status);

            // Content (description)
            if (this.Entry.Content != null)
                this.content = this.Entry.Content.Content.Trim();

            // Location
            this.location = "";
            // The location stays an empty string unless the first location has a value. Only that
            // first location is read.
            if (this.Entry.Locations != null && this.Entry.Locations.Count > 0 && this.Entry.Locations[0].ValueString != null)
                this.location = this.Entry.Locations[0].ValueString.Trim();

            // StartTime - EndTime
            this.EventTimes.Clear();
            EventTime eventTime;
            foreach (When when in this.Entry.Times) {
                // Both bounds are inclusive, so a time starting exactly at PeriodTo is kept.
                if (when.StartTime < PeriodFrom || when.StartTime > PeriodTo)
                    continue;
                eventTime = new EventTime(when.StartTime, when.EndTime);
                foreach (Reminder reminder in when.Reminders)
                    eventTime.Alerts.Add(new Alert(reminder.Minutes, reminder.Hours, reminder.Days, this.toAlertMethod(reminder.Method)));
                this.EventTimes.Add(eventTime);
            }

            // Recurrence
            if (this.Entry.Recurrence != null)
                this.RecurInfo = new RecurInfoRFC2445(this.Entry.Recurrence.Value);

            // Participants
            this.Invitees.Clear();
            foreach (Who who in this.Entry.Participants)
                this.Invitees.Add(new Invitee(who.Email, this.toIsOptional(who), this.toIsOrganiser(who), this.toInviteeStatus(who.Attendee_Status)));

            // Sorting happens after the fill, so the item's order can differ from the entry's
            // order. Save's positional comparisons check against that entry order and then report
            // a change.
            this.EventTimes.Sort(new EventTimeComparer());
            this.Invitees.Sort(new InviteeComparer());
            this.isDirty = false;
        }

        #region Conversions
        /// <summary>
        /// Returns a status string (URI?) to be used in an EventEntry.Status element.
        /// Setting GCalStatus("") won't work. Use null instead.
        /// </summary>
        private string toEventStatus(ItemStatus Status) {
            switch (Status) {
            case ItemStatus.Confirmed:
                return "http://schemas.google.com/g/2005#event.confirmed";
            case ItemStatus.Cancelled:
                return "http://schemas.google.com/g/2005#event.canceled";
            case ItemStatus.Tentative:
                return "http://schemas.google.com/g/2005#event.tentative";
            }
            // Any other status, including None, gives an empty string. Save does not call this for
            // None.
            return "";
        }

        /// <summary>
        /// Cangesto an ItemStatus.
        /// </summary>
        private ItemStatus toItemStatus(EventEntry.EventStatus eventStatus) {
            // An unknown URI maps to None, the same as a missing status element.
            if (eventStatus == null)
                return ItemStatus.None;
            switch (eventStatus.Value) {
            case "http://schemas.google.com/g/2005#event.confirmed":
                return ItemStatus.Confirmed;
            case "http://schemas.google.com/g/2005#event.tentative":
                return ItemStatus.Tentative;
            case "http://schemas.google.com/g/2005#event.canceled":
                return ItemStatus.Cancelled;
            }
            return ItemStatus.None;
        }

        /// <summary>
        /// A missing attendee status or an unrecognised URI both give InviteeStatus.None.
        /// </summary>
        private InviteeStatus toInviteeStatus(Who.AttendeeStatus attendeeStatus) {
            if (attendeeStatus == null)
                return InviteeStatus.None;
            switch (attendeeStatus.Value) {
            case "http://schemas.google.com/g/2005#event.accepted":
                return InviteeStatus.Accepted;
            case "http://schemas.google.com/g/2005#event.declined":
                return InviteeStatus.Declined;
            case "http://schemas.google.com/g/2005#event.invited":
                return InviteeStatus.Invited;
            case "http://schemas.google.com/g/2005#event.tentative":
                return InviteeStatus.Tentative;
            }
            return InviteeStatus.None;
        }

        /// <summary>
        /// None gives null so that no status element is written. The other four values each get
        /// their schema URI.
        /// </summary>
        private Who.AttendeeStatus toAttendeeStatus(InviteeStatus inviteeStatus) {
            if (inviteeStatus == InviteeStatus.None)
                return null;
            Who.AttendeeStatus attendeeStatus = new Who.AttendeeStatus();
            switch (inviteeStatus) {
            case InviteeStatus.Accepted:
                attendeeStatus.Value = "http://schemas.google.com/g/2005#event.accepted"; break;
            case InviteeStatus.Declined:
                attendeeStatus.Value = "http://schemas.google.com/g/2005#event.declined"; break;
            case InviteeStatus.Invited:
                attendeeStatus.Value = "http://schemas.google.com/g/2005#event.invited"; break;
            case InviteeStatus.Tentative:
                attendeeStatus.Value = "http://schemas.google.com/g/2005#event.tentative"; break;
            }
            return attendeeStatus;
        }

        private bool toIsOrganiser(Who who) { return who.Rel == "http://schemas.google.com/g/2005#event.organizer"; }

        /// <summary>
        /// A participant with no attendee type counts as required.
        /// </summary>
        private bool toIsOptional(Who who) { return who.Attendee_Type != null && who.Attendee_Type.Value == "http://schemas.google.com/g/2005#event.optional"; }

        /// <summary>
        /// Email reminders map to Alert, and every other method is cast by its numeric value, so
        /// the two enums must keep matching numbers. toReminderMethod casts back without this
        /// mapping, so a reminder read as email is written back as whichever method shares Alert's
        /// number.
        /// </summary>
        private AlertMethod toAlertMethod(Reminder.ReminderMethod method) {
            if (method == Reminder.ReminderMethod.email)
                return AlertMethod.Alert;
            return (AlertMethod) method;
        }

        private Reminder.ReminderMethod toReminderMethod(AlertMethod method) {
            return (Reminder.ReminderMethod) method;
        }

        /// <summary>
        /// Get the value of an extension property (String.Empty if not found).
        /// </summary>
        /// <returns>value of property or String.Empty</returns>
        private string getExtensionPropertyValue(EventEntry entry, string name) {
            ExtendedProperty prop = this.getExtensionProperty(entry, name);
            if (prop != null)
                return prop.Value;
            return "";
        }

        /// <summary>
        /// Get the last value of an extended property.
        /// </summary>
        /// <returns>last ExtendedProperty of that Name (or null)</returns>
        private ExtendedProperty getExtensionProperty(EventEntry entry, string name) {
            ExtendedProperty result = null;
            // Elements other than ExtendedProperty are skipped. The loop does not stop at the
            // first match, so a later duplicate replaces an earlier one.
            foreach (IExtensionElementFactory prop in entry.ExtensionElements)
                if (prop is ExtendedProperty && ((ExtendedProperty) prop).Name == name)
                    result = (ExtendedProperty) prop;
            return result;
        }

        private string timesToString(ExtensionCollection<When> Times) {
            if (Times.Count == 0)
                return "";
            StringBuilder sb = new StringBuilder();
            foreach (When time in Times)
                sb.AppendFormat("; Start={0}, End={1}", time.StartTime, time.EndTime);
            return sb.ToString().Substring("; ".Length);
        }

        private string locationsToString(ExtensionCollection<Where> Locations) {
            if (Locations.Count == 0)
                return "";
            StringBuilder sb = new StringBuilder();
            foreach (Where location in Locations)
                sb.AppendFormat("; {0}", location.ValueString);
            return sb.ToString().Substring("; ".Length);
        }
        #endregion Conversions
        #endregion Methods
    }
}
