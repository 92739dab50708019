/*
 * Turns a Lotus Notes 6 calendar document into a CalendarItem and writes a few fields back. The
 * four-argument constructor copies the document's items into the base item and then clears the
 * dirty flag. Those items are the sync id, owner flag, subject, body, room or location, notice
 * type, alarm offset, start and end dates limited to the period, chair and attendees, with Notes
 * names looked up in the calendar's address book. Save compares against a fresh read of the same
 * document, and SaveEntry dumps every item as XML. An item made with the parameterless constructor
 * needs CreateEntry before Save reaches Entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Mitano.Common;

namespace Mitano.Model
{
    /// <summary>
    /// Calendar item wrapping a Lotus Notes 6 document; the Notes 6 twin of CalendarItemNotes8.
    /// </summary>
    public class CalendarItemNotes6 : CalendarItem
    {
        private static Loggers log = LogManager.GetLoggers();

        private CalendarNotes6 calendar;
        private bool isValid;
        /// <summary>
        /// Raw NoticeType text; getProperties maps only "C" to Cancelled, so an empty or any other
        /// value counts as Confirmed.
        /// </summary>
        private string noticeType;

        [System.Xml.Serialization.XmlIgnore]
        public override bool IsValid { get { return isValid; } }
        public string NoticeType { get { return noticeType; } }

        [Browsable(false)]
        public Domino11.NotesDocument Entry { get { return (Domino11.NotesDocument)entry; } }

        public CalendarItemNotes6() : base()
        {
            IsInserting = true;
        }

        /// <summary>
        /// IsInserting false marks the item as already stored; isLoading is true only while
        /// getProperties runs.
        /// </summary>
        public CalendarItemNotes6(CalendarNotes6 Calendar, Domino11.NotesDocument Entry, DateTime PeriodFrom, DateTime PeriodTo) : this()
        {
            isLoading = true;
            calendar = Calendar;
            entry = Entry;
            IsInserting = false;
            getProperties(PeriodFrom, PeriodTo);
            isLoading = false;
        }

        internal void CreateEntry(Domino11.NotesDatabase db)
        {
            entry = db.CreateDocument();
        }

        /// <summary>
        /// Writes back only the sync id, owner flag and subject that differ from the document.
        /// </summary>
        public override void Save()
        {
            if (!IsDirty)
                return;
            base.Save();
            // The full DateTime range keeps every stored date, and logging is paused so this
            // comparison read writes no log entries; body, location, times and invitees are never
            // written back here.
            LogManager.Suspend();
            CalendarItemNotes6 stored = new CalendarItemNotes6(calendar, Entry, DateTime.MinValue, DateTime.MaxValue);
            LogManager.Resume();
            if (stored.Id != Id)
                Entry.ReplaceItemValue(SyncIdName, Id.ToString());
            if (stored.IsOwner != IsOwner)
                Entry.ReplaceItemValue(SyncIsOwnerName, IsOwner.ToString());
            if (stored.Title != Title)
                Entry.ReplaceItemValue("Subject", Title);
            Dirty(false);
        }

        private void getProperties(DateTime PeriodFrom, DateTime PeriodTo)
        {
            Ref = Entry.UniversalID;
            Domino11.NotesItem item = Entry.GetFirstItem(SyncIdName);
            if (item != null)
                SetId(item.Text);
            // Only "true", in any letter case, makes the item owned; any other text means not
            // owned.
            isOwner = text(SyncIsOwnerName).Equals("true", StringComparison.InvariantCultureIgnoreCase);
            // Any $Conflict text marks the document invalid.
            isValid = text("$Conflict") == "";
            title = text("Subject");
            content = text("Body");
            // Room wins; Location is read only when Room gives null or empty.
            location = text("Room");
            if (string.IsNullOrEmpty(location))
                location = text("Location");
            noticeType = text("NoticeType");
            status = noticeType == "C" ? ItemStatus.Cancelled : ItemStatus.Confirmed;

            // Without an $AlarmOffset item -1 is passed and "15" gives -15, but unparsable text
            // passes 0, because TryParse sets its out value to 0 on failure.
            int alarmOffset = 1;
            if (Entry.GetFirstItem("$AlarmOffset") != null)
                Int32.TryParse(text("$AlarmOffset"), out alarmOffset);
            SetEventTimes(getDates("StartDateTime", PeriodFrom, PeriodTo), getDates("EndDateTime", PeriodFrom, PeriodTo), -alarmOffset);
            // Only items with more than one event time get RecurInfo, of the class the calendar's
            // CalendarRepeats picks; any other setting leaves it unchanged.
            if (EventTimes.Count > 1 && calendar.CalendarRepeats == CalendarRepeats.UseRDate)
                RecurInfo = new RecurInfoRDate(EventTimes);
            else if (EventTimes.Count > 1 && calendar.CalendarRepeats == CalendarRepeats.UseRRule)
                RecurInfo = new RecurInfoGuess(EventTimes);

            addInvitees(Entry.GetFirstItem("Chair"), true, false);
            addInvitees(Entry.GetFirstItem("RequiredAttendees"), false, false);
            addInvitees(Entry.GetFirstItem("OptionalAttendees"), false, true);
            EventTimes.Sort(new EventTimeComparer());
            Invitees.Sort(new InviteeComparer());
            isDirty = false;
        }

        private string text(string Name)
        {
            return CalendarNotes6.GetTextProperty(Entry, Name);
        }

        /// <summary>
        /// Only each value's date part is compared, so a late time on PeriodTo's day is kept when
        /// PeriodTo is that midnight. A missing item or bad value is logged, and whatever dates
        /// were gathered before it are returned.
        /// </summary>
        private List<DateTime> getDates(string Name, DateTime PeriodFrom, DateTime PeriodTo)
        {
            List<DateTime> results = new List<DateTime>();
            try
            {
                foreach (object value in (Array)Entry.GetFirstItem(Name).GetValueDateTimeArray())
                {
                    DateTime date = (DateTime)((Domino11.NotesDateTime)value).LSLocalTime;
                    if (date.Date >= PeriodFrom && date.Date <= PeriodTo)
                        results.Add(date);
                }
            }
            catch (Exception x)
            {
                log.Write(LogLevel.Error, x);
            }
            return results;
        }

        private void addInvitees(Domino11.NotesItem Item, bool IsOrganiser, bool IsOptional)
        {
            if (Item == null || !(Item.Values is object[]))
                return;
            foreach (object name in (object[])Item.Values)
            {
                string address = name as string;
                // Names containing cn=, or both '@' and '/', go through the address book; other
                // strings are used as they are, and a failed lookup gives "" and so no invitee.
                if (address != null && (address.IndexOf("cn=", StringComparison.InvariantCultureIgnoreCase) >= 0 || (address.IndexOf('@') >= 0 && address.IndexOf('/') >= 0)))
                    address = userToAddress(address);
                if (!string.IsNullOrEmpty(address))
                    Invitees.Add(new Invitee(address, IsOptional, IsOrganiser, InviteeStatus.None));
            }
        }

        /// <summary>
        /// The person's internet address from the address book: by the full name, the name before
        /// '@', then the common name before '/'.
        /// </summary>
        private string userToAddress(string NotesUser)
        {
            Domino11.NotesView users = calendar.AddressBook;
            if (users == null)
                return "";
            // For "CN=Name/O=Org@Domain" the keys tried are the whole text exactly, then
            // "CN=Name/O=Org" exactly, then any name starting with "CN=Name".
            Domino11.NotesViewEntry found = users.GetEntryByKey(NotesUser, true);
            if (found == null && NotesUser.IndexOf('@') >= 0)
                found = users.GetEntryByKey(NotesUser.Substring(0, NotesUser.IndexOf('@')), true);
            if (found == null && NotesUser.IndexOf('/') >= 0)
                found = users.GetEntryByKey(NotesUser.Substring(0, NotesUser.IndexOf('/')), false);
            if (found == null)
                return "";
            object value = found.Document.GetItemValue("InternetAddress");
            return value is object[] ? (string)((object[])value)[0] : (string)value;
        }

        internal void SaveEntry(XmlWriter Writer)
        {
            // The element is named after the document's runtime type and holds each item's text;
            // an XmlWriterLazy receives items through WriteElementOrAttribute instead.
            Writer.WriteStartElement(entry.GetType().ToString());
            Writer.WriteAttributeString("Guid", Entry.UniversalID);
            foreach (Domino11.NotesItem item in (Array)Entry.Items)
            {
                if (Writer is XmlWriterLazy)
                    ((XmlWriterLazy)Writer).WriteElementOrAttribute(item.Name, item.Text);
                else
                    Writer.WriteElementString(item.Name, item.Text);
            }
            Writer.WriteEndElement();
        }
    }
}
