/*
 * Calendar source backed by a Domino11 COM session, serialized as XML with its settings as
 * attributes. Connect opens the session with PasswordText, the ($Users) view of Names.nsf, and the
 * database named by Server and Account. It keeps them in fields that the read and save methods
 * share. GetEntriesInternal reconnects when needed, reads each document of a per-range view into a
 * CalendarItemNotes6 held in entries, and can add inbox invitations not already among them.
 * SaveInsert, SaveUpdate and SaveDelete write items back through each item's Entry document, so
 * Connect must have succeeded first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Mitano.Common;
using Mitano.Controls;
using Mitano.Model;

namespace Mitano.Model
{
    [Serializable]
    public class CalendarNotes6 : CalendarBase, IHasAdvancedProperties
    {
        private static Loggers log = LogManager.GetLoggers();
        private Domino11.NotesSession session;
        private Domino11.NotesDatabase db;
        private Domino11.NotesView nab;
        /// <summary>
        /// Base name for the views this class creates; GetEntriesInternal appends the range and the
        /// pending flag.
        /// </summary>
        private static String calendarViewName = "RalraNia";

        /// <summary>
        /// Null until a Connect finds the address book.
        /// </summary>
        [XmlIgnore]
        public Domino11.NotesView AddressBook
        {
            get { return nab; }
        }

        /// <summary>
        /// When true, every GetEntriesInternal reconnects, even if already Connected.
        /// </summary>
        [DefaultValueAttribute(true)]
        [XmlAttribute]
        public bool AlwaysReconnect { get; set; }

        [XmlAttribute]
        [DefaultValueAttribute(false)]
        public bool ProcessInbox { get; set; }

        [DefaultValueAttribute(false)]
        [XmlAttribute]
        public bool IncludePendingNotices { get; set; }

        [DefaultValueAttribute(CalendarRepeats.Individual)]
        [XmlAttribute]
        public CalendarRepeats CalendarRepeats { get; set; }

        /// <summary>
        /// Only the Individual setting reports true.
        /// </summary>
        [XmlIgnore]
        public override bool SyncRepetitions
        {
            get
            {
                return this.CalendarRepeats == CalendarRepeats.Individual;
            }
        }

        /// <summary>
        /// These values match the DefaultValue attributes. XmlSerializer skips writing a property
        /// at its default and doesn't apply DefaultValue when reading, so an omitted attribute
        /// comes back as the value set here.
        /// </summary>
        public CalendarNotes6()
        {
            this.CalendarType = CalendarType.LotusNotes6;
            AlwaysReconnect = true;
            this.CalendarRepeats = CalendarRepeats.Individual;
        }

        public override String ToString()
        {
            return "Lotus Notes";
        }

        public override AppBase CopyTo(AppBase Destination)
        {
            // The base copies the shared settings and returns Destination; the Notes settings
            // are copied only to another CalendarNotes6.
            AppBase result = base.CopyTo(Destination);
            CalendarNotes6 n = result as CalendarNotes6;
            if (n != null)
            {
                n.AlwaysReconnect = AlwaysReconnect;
                n.ProcessInbox = ProcessInbox;
                n.IncludePendingNotices = IncludePendingNotices;
                n.CalendarRepeats = this.CalendarRepeats;
            }

            return result;
        }

        /// <summary>
        /// base.Connect runs first. Connected is set true before the database check, so a null
        /// database throws into the catch, which sets it false and keeps the exception in
        /// connectEx. The return value is Connected either way.
        /// </summary>
        public override bool Connect()
        {
            base.Connect();

            try
            {
                session = new Domino11.NotesSessionClass();
                session.Initialize(PasswordText);

                // Names.nsf is opened on the same Server; if it isn't found, nab keeps whatever it
                // held before.
                Domino11.NotesDatabase nabdb = session.GetDatabase(Server, "Names.nsf", false);
                if (nabdb != null)
                    nab = nabdb.GetView("($Users)");

                // Account names the database opened on Server.
                db = session.GetDatabase(Server, Account, false);

                Connected = true;

                if (db == null)
                    throw new Exception("Couldn't create Database object.");


            }
            catch (Exception ex)
            {
                log.Write(LogLevel.Error, ex);
                Connected = false;
                connectEx = ex;
            }

            return Connected;
        }

        /// <summary>
        /// Drops the cached entries and clears gotEntries but leaves session and db in place; it
        /// returns true because gotEntries has just been cleared.
        /// </summary>
        public virtual bool Disconnect(bool Force)
        {
            entries = new List<CalendarItem>();
            gotEntries = false;
            return !gotEntries;
        }

        /// <summary>
        /// Opens its own session from the arguments rather than the stored settings, leaving
        /// session and db untouched. testEx is cleared first, so only this attempt's failure is
        /// kept.
        /// </summary>
        public override bool TestConnectivity(string Server, string Account, string Password)
        {
            testEx = null;
            try
            {
                Domino11.NotesSession s = new Domino11.NotesSessionClass();
                s.Initialize(Password);

                // The test database is kept apart from the one the calendar syncs with.
                Domino11.NotesDatabase testDb = s.GetDatabase(Server, Account, false);
                if (testDb == null)
                    throw new Exception("Couldn't create Database object.");

                return true;
            }
            catch (Exception ex)
            {
                log.Write(LogLevel.Error, ex);
                testEx = ex;
                return false;
            }

        }

        /// <summary>
        /// The base writes its part first; then the entries follow inside one Lotus.Notes.Entries
        /// element.
        /// </summary>
        public override void SerializeEntries(XmlWriter Writer)
        {
            base.SerializeEntries(Writer);

            Writer.WriteStartElement("Lotus.Notes.Entries");

            try
            {
                foreach (CalendarItemNotes6 ent in entries)
                    ent.SaveEntry(Writer);
            }
            catch (Exception ex)
            {
                log.Write(LogLevel.Error, ex);
            }

            // Runs even when an entry throws, so the element is still closed; entries after the
            // failing one are not written.
            Writer.WriteEndElement();
        }



        /// <summary>
        /// Returns false only when a needed Connect fails. Otherwise entries is rebuilt from
        /// scratch, so items from an earlier call are not kept.
        /// </summary>
        protected override bool GetEntriesInternal(ItemOptions Options, int SyncBack, int SyncForward)
        {
            if (!Connected || AlwaysReconnect)
            {
                if (!Connect())
                    return false;
            }

            entries = new List<CalendarItem>();

            // Each SyncBack/SyncForward pair, with or without P, gets its own view name, e.g.
            // "RalraNia 7-30 P"; changing the formula text alone does not rebuild a view that
            // already exists.
            string nodeName = string.Format("{0} {1}-{2}{3}", calendarViewName, SyncBack, SyncForward, IncludePendingNotices ? " P" : "");

        
            // getPeriod gets a negative count for the past side; the two dates bound FirstDate
            // when items are filtered on the client.
            DateTime periodFrom = getPeriod(-SyncBack);
            DateTime periodTo = getPeriod(SyncForward);

            // The selection formula picks documents with a CalendarDateTime value within today
            // minus SyncBack months to today plus SyncForward months, the period getPeriod gives,
            // counted on the server.
            processCalendar(periodFrom, periodTo, nodeName, string.Format(@"SELECT (@IsAvailable(CalendarDateTime) & (@Explode(CalendarDateTime) *= @Explode(@TextToTime(@Text(@Adjust(@Today;0;-{0};0;0;0;0)) + ""-"" + @Text(@Adjust(@Today;0;{1};0;0;0;0))))))", SyncBack, SyncForward));

            // Runs after the calendar pass, so items it added are already present when
            // processInbox calls Find.
            if (ProcessInbox)
                processInbox(periodFrom, periodTo);

            return true;
        }

        /// <summary>
        /// Looks the view up by name and creates it with viewText only when it is absent. Each
        /// entry that is a document becomes a CalendarItemNotes6. It is added when IsValid and its
        /// FirstDate date lies from periodFrom to periodTo, both ends included. Entries that aren't
        /// documents, such as categories, are skipped.
        /// </summary>
        private void processCalendar(DateTime periodFrom, DateTime periodTo, string viewName, string viewText)
        {

            log.Write();
            Domino11.NotesView view = db.GetView(viewName);
            if (view == null)
                view = db.CreateView(viewName, viewText, null, false);

            log.Write();

            Domino11.NotesViewNavigator nav = view.CreateViewNav(100000);
            log.Write();

            Domino11.NotesViewEntry dc = nav.GetFirstDocument();
            while (dc != null)
            {
                try
                {
                    if (dc.IsDocument)
                    {
                        log.Write();
                        CalendarItemNotes6 e = new CalendarItemNotes6(this, dc.Document, periodFrom, periodTo);

                        if (e.IsValid)
                            if (e.FirstDate.Date >= periodFrom)
                                if (e.FirstDate.Date <= periodTo)
                                    AddItem(e);
                    }
                }
                catch (Exception ex)
                {
                    log.Write(LogLevel.Error, ex);
                }
                log.Write();
                // This sits outside the try, so the walk continues after a document that threw.
                dc = nav.GetNextDocument(dc);
            }

        }

        /// <summary>
        /// Scans the ($Inbox) view for documents whose AppointmentType text is "3" and whose
        /// NoticeType is "I". Such an item is added only when Find returns nothing for its Ref and
        /// its FirstDate date lies within the period. Unlike processCalendar, there is no IsValid
        /// check.
        /// </summary>
        private void processInbox(DateTime periodFrom, DateTime periodTo)
        {
            Domino11.NotesView view = db.GetView("($Inbox)");
            Domino11.NotesViewNavigator nav = view.CreateViewNav(100000);
            Domino11.NotesViewEntry dc = nav.GetFirstDocument();
            while (dc != null)
            {
                try
                {
                    if (dc.IsDocument && GetTextProperty(dc.Document, "AppointmentType") == "3")
                    {
                        CalendarItemNotes6 f = new CalendarItemNotes6(this, dc.Document, periodFrom, periodTo);
                        if (f.NoticeType == "I")
                        {
                            CalendarItemNotes6 e = (CalendarItemNotes6)Find(f.Ref);

                            if (e == null)
                            {
                                if (f.FirstDate.Date >= periodFrom)
                                    if (f.FirstDate.Date <= periodTo)
                                        AddItem(f);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Write(LogLevel.Error, ex);
                }

                dc = nav.GetNextDocument(dc);
            }
        }




        /// <summary>
        /// Returns the trimmed text of the first item with that name, or an empty string when the
        /// item or its text is null, so callers such as processInbox can compare the result
        /// directly.
        /// </summary>
        public static String GetTextProperty(Domino11.NotesDocument Entry, String Name)
        {
            Domino11.NotesItem itm = Entry.GetFirstItem(Name);
            if (itm != null && itm.Text != null)
            {
                return itm.Text.Trim();
            }

            return "";
        }

        /// <summary>
        /// SaveInsert later gives the item its document through CreateEntry.
        /// </summary>
        public override CalendarItem CreateItem()
        {
            return new CalendarItemNotes6();
        }

        /// <summary>
        /// Expects a CalendarItemNotes6. CreateEntry makes the document in db, Save copies the
        /// item's values, and Entry.Save stores it, in that order.
        /// </summary>
        protected override bool SaveInsert(CalendarItem Item)
        {
            base.SaveInsert(Item);

            CalendarItemNotes6 ci = Item as CalendarItemNotes6;
            ci.CreateEntry(db);
            ci.Save();
            ci.Entry.Save(true, false, false);

            return true;
        }


        /// <summary>
        /// Unlike SaveInsert there is no CreateEntry; the item reuses the Entry it already holds.
        /// </summary>
        protected override bool SaveUpdate(CalendarItem Item)
        {
            base.SaveUpdate(Item);

            CalendarItemNotes6 ci = Item as CalendarItemNotes6;
            ci.Save();
            ci.Entry.Save(true, false, false);
            return true;
        }

        /// <summary>
        /// ci.Save runs before Entry.Remove deletes the document from the database.
        /// </summary>
        protected override bool SaveDelete(CalendarItem Item)
        {
            base.SaveDelete(Item);

            CalendarItemNotes6 ci = Item as CalendarItemNotes6;
            ci.Save();
            ci.Entry.Remove(true);

            return true;
        }


        public override string Information
        {
            get
            {
                return "Find the Server and Account in Notes by selecting 'Edit Current' under your location in the status bar. When running, if you are prompted for the password to the Notes ID File, select 'File > Security > User Security' and disable the prompt.";
            }
        }

        /// <summary>
        /// Connects on demand when not Connected, then reads the named value from the session's
        /// environment.
        /// </summary>
        public string EnvironmentString(string Name)
        {
            if (!Connected)
                Connect();

            return session.GetEnvironmentString(Name, false);
        }

        /// <summary>
        /// Source is passed on to the AdvancedNotes control.
        /// </summary>
        public Control GetAdvancedControl(object Source)
        {
            return new AdvancedNotes(Source);
        }

        /// <summary>
        /// Pairs the enum value with its StringEnum text. The setter reads only Key, which must
        /// hold a CalendarRepeats or the cast throws. XmlIgnore keeps this out of the XML, where
        /// CalendarRepeats itself is stored.
        /// </summary>
        [XmlIgnore]
        public DictionaryEntry CalendarRepeatsDE
        {
            get
            {
                return new DictionaryEntry(CalendarRepeats, StringEnum.GetStringValue(this.CalendarRepeats));
            }
            set 
            {
                CalendarRepeats = (CalendarRepeats)value.Key;
            }
        }
    }
}
