/*
 * Maps one Exchange Web Services appointment onto the shared calendar item model. One constructor
 * makes a new appointment on the calendar's service for insertion. The other reads an existing
 * appointment, copying its subject, body, location, times inside a period, recurrence and
 * attendees, and leaves the item clean. Save copies the item's values back onto the appointment
 * when it is dirty, SaveEntry writes a short XML summary of it, and two converters translate
 * attendee response types in both directions.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Microsoft.Exchange.WebServices.Data;
using Mitano.Common;

namespace Mitano.Model
{
    /// <summary>
    /// Calendar item wrapping an Exchange appointment; the sync id and owner flag are kept in
    /// extended properties of the appointment.
    /// </summary>
    public class CalendarItemExchange : CalendarItem
    {
        private static Loggers log = LogManager.GetLoggers();

        /// <summary>
        /// The sync id and the owner flag are both stored as string properties: the Guid as its
        /// text and the flag as bool text such as "True".
        /// </summary>
        public static ExtendedPropertyDefinition SyncIdDef = new ExtendedPropertyDefinition(SyncProps, SyncIdName, MapiPropertyType.String);
        public static ExtendedPropertyDefinition SyncIsOwnerDef = new ExtendedPropertyDefinition(SyncProps, SyncIsOwnerName, MapiPropertyType.String);

        [Browsable(false)]
        public Appointment Entry { get { return (Appointment)entry; } }

        public CalendarItemExchange(CalendarExchange Calendar) : base()
        {
            // IsInserting marks the item as new, unlike one built by the reading constructor.
            entry = new Appointment(Calendar.Service);
            IsInserting = true;
        }

        public CalendarItemExchange(Appointment Entry, DateTime PeriodFrom, DateTime PeriodTo) : base()
        {
            // isLoading is held true while the fields are filled, and getProperties clears isDirty
            // at the end, so a freshly read item starts clean.
            isLoading = true;
            entry = Entry;
            IsInserting = false;
            getProperties(PeriodFrom, PeriodTo);
            isLoading = false;
        }

        /// <summary>
        /// Reads the appointment; its own start and end count only when they fall in the period,
        /// and a series' other occurrences are added by the calendar.
        /// </summary>
        private void getProperties(DateTime PeriodFrom, DateTime PeriodTo)
        {
            Ref = Entry.Id.UniqueId;
            string value;
            // An empty sync id is ignored, which leaves the item's id unset.
            if (Entry.TryGetProperty(SyncIdDef, out value) && !string.IsNullOrEmpty(value))
                SetId(value);
            // A missing owner property keeps isOwner as it was; a present but unparsable one sets
            // it to false, because Boolean.TryParse does that on failure.
            if (Entry.TryGetProperty(SyncIsOwnerDef, out value))
                Boolean.TryParse(value, out isOwner);

            title = Entry.Subject ?? "";
            content = Entry.Body == null ? "" : Entry.Body.Text ?? "";
            location = Entry.Location ?? "";

            // Both bounds are inclusive, so a start equal to PeriodTo counts; a series that began
            // before PeriodFrom adds no time of its own here.
            if (Entry.Start >= PeriodFrom && Entry.Start <= PeriodTo)
                EventTimes.Add(new EventTime(Entry.Start, Entry.End));
            if (Entry.Recurrence != null)
                RecurInfo = new RecurInfoExchange(Entry.Start, Entry.End, Entry.Recurrence);

            // Optional attendees are built with the second argument true; both sets are then
            // sorted with InviteeComparer, which gives a fixed order.
            foreach (Attendee attendee in Entry.RequiredAttendees)
                Invitees.Add(new Invitee(attendee.Address, false, false, toInviteeStatus(attendee.ResponseType)));
            foreach (Attendee attendee in Entry.OptionalAttendees)
                Invitees.Add(new Invitee(attendee.Address, true, false, toInviteeStatus(attendee.ResponseType)));
            Invitees.Sort(new InviteeComparer());
            isDirty = false;
        }

        /// <summary>
        /// Writes the item into its appointment; a repeating item gets its recurrence.
        /// </summary>
        public override void Save()
        {
            // A clean item is left untouched; base.Save runs before the values are copied.
            if (!IsDirty)
                return;
            base.Save();
            // An empty id is not written, so an unlinked item gets no sync id property, while the
            // owner flag is written every time.
            if (Id != Guid.Empty)
                Entry.SetExtendedProperty(SyncIdDef, Id.ToString());
            Entry.SetExtendedProperty(SyncIsOwnerDef, IsOwner.ToString());
            Entry.Subject = Title;
            Entry.Body = Content;
            Entry.Location = Location;
            // Only the first EventTime sets the start and end; with none, the appointment keeps
            // its times.
            if (EventTimes.Count > 0)
            {
                Entry.Start = EventTimes[0].StartTime;
                Entry.End = EventTimes[0].EndTime;
            }
            // The recurrence is replaced only for a repeating item that has RecurInfo; otherwise
            // any existing recurrence stays.
            if (IsRepeating && RecurInfo != null)
                Entry.Recurrence = RecurInfoPersistExchange.GetRecurrence(RecurInfo);

            // Attendees are rebuilt from Invitees, so removed invitees disappear, and each added
            // attendee gets its mapped response type.
            Entry.RequiredAttendees.Clear();
            Entry.OptionalAttendees.Clear();
            foreach (Invitee invitee in Invitees)
                (invitee.IsOptional ? Entry.OptionalAttendees : Entry.RequiredAttendees).Add(invitee.Email).ResponseType = toResponseType(invitee.Status);
        }

        internal void SaveEntry(XmlWriter Writer)
        {
            Writer.WriteStartElement("Appointment");
            // An appointment without an Id writes an empty Id. Times go through DateTime.ToString,
            // so their format follows the current culture, and the recurrence is written only as
            // the type name of its pattern.
            Writer.WriteAttributeString("Id", Entry.Id == null ? "" : Entry.Id.UniqueId);
            Writer.WriteAttributeString("Subject", Entry.Subject ?? "");
            Writer.WriteAttributeString("Start", Entry.Start.ToString());
            Writer.WriteAttributeString("End", Entry.End.ToString());
            Writer.WriteAttributeString("Location", Entry.Location ?? "");
            if (Entry.Recurrence != null)
                Writer.WriteAttributeString("Recurrence", Entry.Recurrence.GetType().Name);
            Writer.WriteEndElement();
        }

        private InviteeStatus toInviteeStatus(MeetingResponseType? response)
        {
            // Null and every other response, such as Organizer or Unknown, map to None.
            switch (response)
            {
                case MeetingResponseType.Accept: return InviteeStatus.Accepted;
                case MeetingResponseType.Decline: return InviteeStatus.Declined;
                case MeetingResponseType.Tentative: return InviteeStatus.Tentative;
                case MeetingResponseType.NoResponseReceived: return InviteeStatus.Invited;
            }
            return InviteeStatus.None;
        }

        private MeetingResponseType toResponseType(InviteeStatus status)
        {
            // None and any unmapped status give Unknown, so an Organizer response that was read in
            // comes back out as Unknown.
            switch (status)
            {
                case InviteeStatus.Accepted: return MeetingResponseType.Accept;
                case InviteeStatus.Declined: return MeetingResponseType.Decline;
                case InviteeStatus.Tentative: return MeetingResponseType.Tentative;
                case InviteeStatus.Invited: return MeetingResponseType.NoResponseReceived;
            }
            return MeetingResponseType.Unknown;
        }
    }
}
