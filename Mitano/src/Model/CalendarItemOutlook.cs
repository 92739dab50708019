/*
 * Maps an Outlook appointment to a calendar item and back. The constructor that takes an
 * appointment copies its subject, body, location, meeting status, recipients and two user
 * properties (the sync id and the owner flag) into the item's fields while isLoading is set, then
 * leaves the item clean. Save writes the same data back, but only when the item is dirty. Small
 * switch helpers translate between Outlook's response and meeting status enums and the item's own
 * status types.
 */
using System;

using Outlook = Microsoft.Office.Interop.Outlook;
using Mitano.Common;

namespace Mitano.Model
{
    public class CalendarItemOutlook : CalendarItem
    {
        public Outlook.AppointmentItem Entry { get { return (Outlook.AppointmentItem)entry; } }

        public CalendarItemOutlook()
        {
            this.IsInserting = true;
        }

        public CalendarItemOutlook(Outlook.AppointmentItem Entry)
        {
            this.isLoading = true;
            this.entry = Entry;
            this.IsInserting = false;
            getProperties();
            isLoading = false;
        }

        /// <summary>
        /// Writes the item into its appointment: the sync id and owner flag as the user properties
        /// getProperties reads back, then subject, body, location, the first event time and the
        /// invitees as recipients.
        /// </summary>
        public override void Save()
        {
            if (!IsDirty)
                return;
            base.Save();
            // An empty Id is not stored, so a new item gets no sync id property until it has one.
            if (Id != Guid.Empty)
                setProperty(SyncIdName, Id.ToString());
            setProperty(SyncIsOwnerName, IsOwner.ToString());
            Entry.Subject = Title;
            Entry.Body = Content;
            Entry.Location = Location;
            // Only the first event time is written; an item with no event times keeps the
            // appointment's existing start and end.
            if (EventTimes.Count > 0)
            {
                Entry.Start = EventTimes[0].StartTime;
                Entry.End = EventTimes[0].EndTime;
            }
            // Recipients are cleared and rebuilt from Invitees. Outlook collections start at index
            // 1, so removing index 1 always takes the first one that remains.
            while (Entry.Recipients.Count > 0)
                Entry.Recipients.Remove(1);
            foreach (Invitee invitee in Invitees)
                Entry.Recipients.Add(invitee.Email).MeetingResponseStatus = toResponseStatus(invitee);
        }

        Outlook.OlResponseStatus toResponseStatus(Invitee invitee)
        {
            // The organiser flag wins over the invitee status; any status outside the four handled
            // cases maps to olResponseNone.
            if (invitee.IsOrganiser)
                return Outlook.OlResponseStatus.olResponseOrganized;
            switch (invitee.Status)
            {
                case InviteeStatus.Accepted:
                    return Outlook.OlResponseStatus.olResponseAccepted;
                case InviteeStatus.Declined:
                    return Outlook.OlResponseStatus.olResponseDeclined;
                case InviteeStatus.Tentative:
                    return Outlook.OlResponseStatus.olResponseTentative;
                case InviteeStatus.Invited:
                    return Outlook.OlResponseStatus.olResponseNotResponded;
            }
            return Outlook.OlResponseStatus.olResponseNone;
        }

        void setProperty(string Name, string Value)
        {
            Outlook.UserProperty prop = Entry.UserProperties.Find(Name, true);
            if (prop == null)
                prop = Entry.UserProperties.Add(Name, Outlook.OlUserPropertyType.olText, false, null);
            // Values are always stored as text. The owner flag is written as "True" or "False",
            // which is why getProperties compares it ignoring case.
            prop.Value = Value;
        }

        void getProperties()
        {
            Ref = Entry.EntryID;
            Outlook.ItemProperty prop;
            prop = Entry.ItemProperties[SyncIdName];
            // A missing or empty property leaves the id or owner flag as it was.
            if (prop != null && prop.Value != null && prop.Value.ToString() != "")
                SetId(prop.Value.ToString());
            prop = Entry.ItemProperties[SyncIsOwnerName];
            if (prop != null && prop.Value != null && prop.Value.ToString() != "")
                isOwner = prop.Value.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);

            title = Entry.Subject;
            status = toItemStatus(Entry.MeetingStatus);
            content = Entry.Body;
            location = Entry.Location;
            Invitees.Clear();
            // A recipient whose response is olResponseOrganized becomes an organiser invitee with
            // status Accepted.
            foreach (Outlook.Recipient recipient in Entry.Recipients)
                Invitees.Add(new Invitee(recipient.Address, isOptional(Entry, recipient), recipient.MeetingResponseStatus == Outlook.OlResponseStatus.olResponseOrganized, toInviteeStatus(recipient.MeetingResponseStatus)));

            // Fields are set directly and the dirty flag is cleared at the end, so loading never
            // leaves the item marked as changed.
            this.isDirty = false;
        }

        bool isOptional(Outlook.AppointmentItem entry, Outlook.Recipient recipient)
        {
            return false;
        }

        InviteeStatus toInviteeStatus(Outlook.OlResponseStatus olResponseStatus)
        {
            switch (olResponseStatus)
            {
                case Outlook.OlResponseStatus.olResponseAccepted:
                // Organized maps to Accepted, so an organiser read back from Outlook arrives as
                // Accepted plus the organiser flag; unlisted values give None.
                case Outlook.OlResponseStatus.olResponseOrganized:
                    return InviteeStatus.Accepted;
                case Outlook.OlResponseStatus.olResponseDeclined:
                    return InviteeStatus.Declined;
                case Outlook.OlResponseStatus.olResponseTentative:
                    return InviteeStatus.Tentative;
                case Outlook.OlResponseStatus.olResponseNotResponded:
                    return InviteeStatus.Invited;
            }
            return InviteeStatus.None;
        }

        ItemStatus toItemStatus(Outlook.OlMeetingStatus olMeetingStatus)
        {
            switch (olMeetingStatus)
            {
                case Outlook.OlMeetingStatus.olMeeting:
                case Outlook.OlMeetingStatus.olMeetingReceived:
                case Outlook.OlMeetingStatus.olMeetingReceivedAndCanceled:
                    return ItemStatus.Confirmed;
                case Outlook.OlMeetingStatus.olMeetingCanceled:
                    return ItemStatus.Cancelled;
                case Outlook.OlMeetingStatus.olNonMeeting:
                    return ItemStatus.None;
            }
            // Any meeting status not listed above is also treated as Confirmed.
            return ItemStatus.Confirmed;
        }
    }
}
