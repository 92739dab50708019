/*
 * Wraps a Lotus Notes document as a CalendarItem. The loading constructor reads the document's
 * items into the item through getProperties: subject, body, room or location, notice type,
 * sequence number, alarm offset, start and end date lists, and the chair, required and optional
 * attendee lists. Attendee names are turned into e-mail addresses through the owning calendar's
 * user lookup. Save reloads the document into a temporary item with logging suspended and writes
 * back only the sync id, owner flag and subject where they differ. SaveEntry dumps the document as
 * XML for the trace log, and NotesData8, NotesItemEntry8 and NotesItemObject8 expose the
 * document's items as nested objects for inspection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Xml;
using Domino12;
using Mitano.Common;
using Mitano.Model;

namespace Mitano.Model {
    public partial class CalendarItemNotes8 : CalendarItem {
        private static Loggers log = LogManager.GetLoggers();

        /// <summary>
        /// The owning calendar, used for its repeat mode and its user lookup. It is set only by the
        /// loading constructor.
        /// </summary>
        private CalendarNotes8 calendar;
        /// <summary>
        /// False when the document's $Conflict text is not exactly empty.
        /// </summary>
        private bool isValid;
        /// <summary>
        /// The SequenceNum item parsed as an integer. It stays 0 when the item is missing or does
        /// not parse.
        /// </summary>
        private int sequenceNum;
        public string noticeType;

        #region Accessors
        [System.Xml.Serialization.XmlIgnore]
        public override bool IsValid { get { return this.isValid; } }
        public int SequenceNum { get { return this.sequenceNum; } }
        public string NoticeType { get { return this.noticeType; } }

        [Browsable(false)]
        public NotesDocument Entry { get { return (NotesDocument) entry; } }
        #endregion Accessors

        #region Constructors
        /// <summary>
        /// A new item is flagged as inserting and has no document until CreateEntry is called.
        /// </summary>
        public CalendarItemNotes8() : base() {
            log.Write();
            this.IsInserting = true;
        }

        /// <summary>
        /// Loading constructor. Dates are filtered by calendar date against the period, and
        /// calendar must be set because getProperties reads its repeat mode.
        /// </summary>
        public CalendarItemNotes8(CalendarNotes8 Calendar, NotesDocument Entry, DateTime PeriodFrom, DateTime PeriodTo)
            : this() {
            this.isLoading = true;
            this.calendar = Calendar;
            this.entry = Entry;
            this.IsInserting = false;
            this.getProperties(PeriodFrom, PeriodTo);
            this.isLoading = false;
        }
        #endregion Constructors

        #region Overrides
        protected override object GetData() { return new NotesData8(this); }
        #endregion Overrides

        #region Methods
        /// <summary>
        /// Creates a fresh document in the given database to back a new item. Save and
        /// getProperties both work on this document.
        /// </summary>
        internal void CreateEntry(NotesDatabase db) {
            this.entry = db.CreateDocument();
        }

        /// <summary>
        /// This method writes only the sync id, owner flag and subject into the document. Comparing
        /// against a fresh reload avoids rewriting any item whose value already matches.
        /// </summary>
        public override void Save() {
            if (!this.IsDirty)
                return;
            base.Save();
            // Suspending keeps the reload's getProperties, including its trace dump, out of the
            // log.
            LogManager.Suspend();
            // The full DateTime range filters no date out of the reload. The reload also reads
            // calendar's repeat mode if it finds more than one time.
            CalendarItemNotes8 reloadedItem = new CalendarItemNotes8(this.calendar, this.Entry, DateTime.MinValue, DateTime.MaxValue);
            LogManager.Resume();
            if (reloadedItem.Id != this.Id)
                Entry.ReplaceItemValue(CalendarItem.SyncIdName, this.Id.ToString());
            if (reloadedItem.IsOwner != this.IsOwner)
                Entry.ReplaceItemValue(CalendarItem.SyncIsOwnerName, this.IsOwner.ToString());
            if (reloadedItem.Title != this.Title)
                Entry.ReplaceItemValue("Subject", this.Title);
            Dirty(false);
        }

        /// <summary>
        /// Reads document items into the backing fields, then builds times, recurrence and invitees
        /// and clears the dirty flag. Text items are read through CalendarNotes8.GetTextProperty.
        /// </summary>
        private void getProperties(DateTime PeriodFrom, DateTime PeriodTo) {
            log.Write(LogLevel.Information, "Start");

            // Dump the entry to the log
            if (log.IncludesLevel(LogLevel.Trace)) {
                StringBuilder sb = new StringBuilder();
                this.SaveEntry(new XmlWriterLazy(sb));
                log.Write(LogLevel.Trace, sb.ToString());
            }

            log.Write(LogLevel.Information, "Ready");

            this.Ref = this.Entry.UniversalID;

            log.Write(LogLevel.Information, "Getting Id");
            // The Id is set only when the sync-id item exists.
            NotesItem item = this.Entry.GetFirstItem(CalendarItem.SyncIdName);
            if (item != null)
                this.SetId(item.Text);

            log.Write(LogLevel.Information, "Getting IsOwner");
            // Owner only when the text is "true" in any letter case; any other text gives false.
            this.isOwner = this.getTextProperty(CalendarItem.SyncIsOwnerName).Equals("true", StringComparison.InvariantCultureIgnoreCase);

            this.isValid = this.getTextProperty("$Conflict") == "";
            this.title = this.getTextProperty("Subject");
            this.content = this.getTextProperty("Body");
            this.location = this.getTextProperty("Room");
            this.noticeType = this.getTextProperty("NoticeType");
            // Room wins over Location. Location is read only when Room is null or empty.
            if (string.IsNullOrEmpty(this.location))
                this.location = this.getTextProperty("Location");
            Int32.TryParse(this.getTextProperty("SequenceNum"), out this.sequenceNum);
            this.status = this.noticeTypeToStatus(this.getTextProperty("NoticeType"));
            // The default offset of 1 is used when $AlarmOffset is absent. TryParse writes 0 into
            // alarmOffset on failure, so a present but unparsable value gives 0, not 1.
            int alarmOffset = 1;
            if (this.Entry.GetFirstItem("$AlarmOffset") != null)
                Int32.TryParse(this.getTextProperty("$AlarmOffset"), out alarmOffset);
            log.Write(LogLevel.Information, "Getting Dates");
            // Start and end lists are filtered separately before going to SetEventTimes. The
            // offset is negated, so an $AlarmOffset of 15 is passed as -15.
            this.SetEventTimes(this.getDates("StartDateTime", PeriodFrom, PeriodTo), this.getDates("EndDateTime", PeriodFrom, PeriodTo), -alarmOffset);
            // With more than one time, the calendar's repeat mode decides what happens. Individual
            // sets no rule, UseRDate builds a RecurInfoRDate and UseRRule builds a RecurInfoGuess
            // from the times. A single time never gets a rule here.
            if (EventTimes.Count > 1)
                switch (this.calendar.CalendarRepeats) {
                case CalendarRepeats.Individual:
                    break;
                case CalendarRepeats.UseRDate:
                    this.RecurInfo = new RecurInfoRDate(EventTimes);
                    break;
                case CalendarRepeats.UseRRule:
                    this.RecurInfo = new RecurInfoGuess(EventTimes);
                    break;
                }

            log.Write();
            // Chair entries become organisers, RequiredAttendees become required and
            // OptionalAttendees become optional. The sort that follows reorders them.
            this.addInvitees(this.Entry.GetFirstItem("Chair"), true, false);
            this.addInvitees(this.Entry.GetFirstItem("RequiredAttendees"), false, false);
            this.addInvitees(this.Entry.GetFirstItem("OptionalAttendees"), false, true);
            this.EventTimes.Sort(new EventTimeComparer());
            this.Invitees.Sort(new InviteeComparer());
            this.isDirty = false;
        }

        private string getTextProperty(string name) {
            log.WriteFormat(LogLevel.Trace, "Getting {0}", name);
            return CalendarNotes8.GetTextProperty(this.Entry, name);
        }

        /// <summary>
        /// Adds one invitee for each string value of a multi-value item. Non-string values, empty
        /// addresses and a Values that is not an object array add nothing. A failure on one value
        /// is logged, and the remaining values are still processed.
        /// </summary>
        private void addInvitees(NotesItem item, bool isOrganiser, bool isOptional) {
            log.Write();
            if (item == null)
                return;
            // Notes might return an object[]
            if (item != null && item.Values is object[]) {
            log.Write();
                object[] items = (object[]) item.Values;
                for (int index = 0; index < items.Length; index++) {
            log.Write();
                    object obj = items[index];
                    try {
                        if (obj is string) {
                            string address = this.getAddress((string) obj);
                            if (!string.IsNullOrEmpty(address))
                                this.Invitees.Add(new Invitee(address, isOptional, isOrganiser, InviteeStatus.None));
                        }
                    } catch (Exception x) {
                        log.Write(LogLevel.Error, x);
                    }
                }
            }
        }

        /// <summary>
        /// "." and plain e-mail addresses (an @ with no /) are returned as they are. A name
        /// containing "cn=" in any case, or one with both @ and /, is looked up, so "CN=Name/O=Org"
        /// goes to the lookup and "name@host" does not. Anything else is returned unchanged.
        /// </summary>
        private string getAddress(string name) {
            log.Write(LogLevel.Trace, name);
            if (name == ".")
                return name;
            if (name.IndexOf('@') >= 0 && name.IndexOf('/') < 0)  // E-mail address
                    return name;
            if (name.IndexOf("cn=", StringComparison.InvariantCultureIgnoreCase) >= 0)
                return this.UserToAddress(name);
            if (name.IndexOf('@') >= 0 && name.IndexOf('/') >= 0)
                return this.UserToAddress(name);
            return name;
        }

        /// <summary>
        /// Looks up the user's document through the calendar and returns its InternetAddress. When
        /// GetUser returns null, the result is an empty string.
        /// </summary>
        public string UserToAddress(string NotesUser) {
            log.Write();
            return GetDocItem(this.calendar.GetUser(NotesUser), "InternetAddress");
        }

        /// <summary>
        /// A multi-value item gives only its first element. A missing document or value gives an
        /// empty string.
        /// </summary>
        public string GetDocItem(NotesDocument Doc, string Name) {
            log.WriteFormat(LogLevel.Trace, "Doc={0} Name={1}", Doc, Name);
            if (Doc == null)
                return "";
            object value = Doc.GetItemValue(Name);
            if (value == null)
                return "";
            if (value is object[])
                return (string) ((object[]) value)[0];
            return (string) value;
        }

        /// <summary>
        /// NoticeType "C" means cancelled; any other value, including an empty one, is confirmed.
        /// </summary>
        private ItemStatus noticeTypeToStatus(string noticeType) {
            switch (noticeType) {
            case "C":
                return ItemStatus.Cancelled;
            }
            return ItemStatus.Confirmed;
        }

        /// <summary>
        /// Keeps values whose midnight date lies within the inclusive period. With PeriodFrom at
        /// 10:00 on some day, an 11:00 time that same day is dropped, because its midnight is
        /// earlier. With PeriodTo at 10:00, a 23:00 time that day is kept. A missing item or a
        /// failed read is logged and returns whatever was gathered so far, possibly nothing.
        /// </summary>
        private List<DateTime> getDates(string name, DateTime PeriodFrom, DateTime PeriodTo) {
            log.Write();
            List<DateTime> results = new List<DateTime>();
            try {
                NotesItem item = this.Entry.GetFirstItem(name);
                Array values = (Array) item.GetValueDateTimeArray();
                foreach (object obj in values) {
                    DateTime date = this.getDate(obj);
                    if (date.Date >= PeriodFrom && date.Date <= PeriodTo)
                        results.Add(date);
                }
            } catch (Exception x) {
                log.Write(LogLevel.Error, x);
            }
            return results;
        }

        /// <summary>
        /// The value must be a NotesDateTime; its local time is returned as a DateTime.
        /// </summary>
        private DateTime getDate(object value) {
            return (DateTime) ((NotesDateTime) value).LSLocalTime;
        }

        private bool inRange(NotesDateTime when, DateTime periodFrom, DateTime periodTo) {
            DateTime date = (DateTime) when.LSLocalTime;
            return date.Date >= periodFrom && date.Date <= periodTo;
        }

        /// <summary>
        /// Writes an element named after the entry's runtime type, carrying its UniversalID. Inside
        /// it are a Document element with the start and end dates and selected named items,
        /// followed by all items. The end calls sit outside the try blocks, so errors are logged
        /// and the element opened at that level is still closed.
        /// </summary>
        internal void SaveEntry(XmlWriter Writer) {
            Writer.WriteStartElement(this.entry.GetType().ToString());
            try {
                Writer.WriteAttributeString("Guid", this.Entry.UniversalID);
                Writer.WriteStartElement("Document");
                try {
                    this.SaveDates(Writer, new string[] {
                        "StartDateTime", "EndDateTime"
                    });
                    this.SaveNamedItems(Writer, new string[] {
                        "Subject", "Room", "Location", "OrgRepeat"
                    });
                } catch (Exception x) {
                    log.Write(LogLevel.Error, x);
                }
                Writer.WriteEndElement();
                this.SaveAllItems(Writer);
            } catch (Exception x) {
                log.Write(LogLevel.Error, x);
            }
            Writer.WriteEndElement();
        }

        private void SaveDates(XmlWriter Writer, string[] names) {
            foreach (string name in names) {
                // The full range means every stored date is written.
                foreach (DateTime dt in getDates(name, DateTime.MinValue, DateTime.MaxValue)) {
                    Writer.WriteStartElement(name);
                    Writer.WriteAttributeString("Value", dt.ToString());
                    Writer.WriteEndElement();
                }
            }
        }

        private void SaveNamedItems(XmlWriter Writer, string[] names) {
            foreach (string name in names) {
                NotesItem item = this.Entry.GetFirstItem(name);
                if (item != null) {
                    // An XmlWriterLazy chooses between element and attribute itself. Other writers
                    // get one element per item, and errors writing its text are logged.
                    if (Writer is XmlWriterLazy)
                        ((XmlWriterLazy) Writer).WriteElementOrAttribute(item.Name, item.Text);
                    else {
                        Writer.WriteStartElement(name);
                        try {
                            Writer.WriteString(item.Text);
                        } catch (Exception x) {
                            log.Write(LogLevel.Error, x);
                        }
                        Writer.WriteEndElement();
                    }
                }
            }
        }

        private void SaveAllItems(XmlWriter Writer) {
            Writer.WriteStartElement("Items");
            try {
                foreach (NotesItem item in (Array) this.Entry.Items) {
                    if (Writer is XmlWriterLazy)
                        ((XmlWriterLazy) Writer).WriteElementOrAttribute(item.Name, item.Text);
                    else {
                        Writer.WriteStartElement(item.Name);
                        try {
                            Writer.WriteString(item.Text);
                        } catch (Exception x) {
                            log.Write(LogLevel.Error, x);
                        }
                        Writer.WriteEndElement();
                    }
                }
            } catch (Exception x) {
                log.Write(LogLevel.Error, x);
            }
            Writer.WriteEndElement();
        }
        #endregion Methods
    }

    /// <summary>
    /// Builds a tree of ExpandableObject nodes under Data: an Items child with one node per
    /// multi-value item, each holding a Values node with the raw values. Any failure while building
    /// is swallowed, leaving the part already built.
    /// </summary>
    public class NotesData8 {
        private CalendarItemNotes8 parent;

        #region Accessors
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public NotesDocument Entry { get { return this.parent.Entry; } }

        public ExpandableObject Data { get; set; }

        /// <summary>
        /// Rebuilt on every read, with one entry per document item carrying its name and text.
        /// </summary>
        public List<NotesItemEntry8> Items {
            get {
                List<NotesItemEntry8> list = new List<NotesItemEntry8>();
                foreach (NotesItem item in (Array) this.Entry.Items)
                    list.Add(new NotesItemEntry8(item.Name, item.Text, item));
                return list;
            }
        }
        #endregion Accessors

        #region Constructor
        public NotesData8(CalendarItemNotes8 Parent) {
            this.parent = Parent;
            try {
                this.Data = new ExpandableObject(this);
                ExpandableObject items = this.Data.AddChild("Items");
                foreach (NotesItem item in (Array) this.Entry.Items) {
                    if (item.Values is Array) {
                        ExpandableObject values = items.AddChild(item).AddChild("Values");
                        foreach (object value in (Array) item.Values)
                            values.AddChild(value);
                    }
                }
            } catch {
            }
        }
        #endregion Constructor
    }

    /// <summary>
    /// An array object is split into its elements, each cast to NotesItem and wrapped. Any other
    /// object is kept as is in Object.
    /// </summary>
    public class NotesItemEntry8 {
        #region Accessors
        public string Name { get; set; }
        public string Value { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public object Object { get; set; }
        public List<NotesItemObject8> Objects { get; set; }
        #endregion Accessors

        #region Constructor
        public NotesItemEntry8(string Name, string Value, object Object) {
            this.Name = Name;
            this.Value = Value;
            if (Object is Array) {
                this.Objects = new List<NotesItemObject8>();
                foreach (NotesItem item in (Array) Object)
                    this.Objects.Add(new NotesItemObject8(item));
            } else
                this.Object = Object;
        }
        #endregion Constructor
    }

    /// <summary>
    /// Copies a multi-value item's values into ItemValues. For an item whose Values is not an
    /// array, ItemValues stays null.
    /// </summary>
    public class NotesItemObject8 {
        #region Accessors
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public NotesItem Item { get; set; }
        public List<object> ItemValues { get; set; }
        #endregion Accessors

        #region Constructors
        public NotesItemObject8(NotesItem Item) {
            this.Item = Item;
            if (Item.Values is Array) {
                this.ItemValues = new List<object>();
                foreach (object obj in (Array) Item.Values)
                    this.ItemValues.Add(obj);
            }
        }
        #endregion Constructors
    }
}
