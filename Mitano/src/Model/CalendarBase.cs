/*
 * Holds the shared state and workflow of one calendar connection: credentials, the loaded list of
 * CalendarItem entries, and the steps to load, merge, save and serialize them. GetEntries calls
 * the overridable GetEntriesInternal hooks, which fill the list through AddItem and AddException;
 * exception items are then swapped in for the items they override, and the list is sorted. Save
 * walks the dirty items and sends each to SaveInsert, SaveDelete or SaveUpdate, between SaveBegin
 * and SaveEnd. Subclasses supply the actual back end by overriding these hooks, CreateItem and
 * Connect.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Mitano.Common;

namespace Mitano.Model
{
    /// <summary>
    /// The XmlInclude list lets XmlSerializer write and read these derived calendar types wherever
    /// a CalendarBase is declared.
    /// </summary>
    [Serializable, XmlInclude(typeof(CalendarWebDav)), XmlInclude(typeof(CalendarDummy)),
    XmlInclude(typeof(CalendarGoogle)), XmlInclude(typeof(CalendarNotes6)),
    XmlInclude(typeof(CalendarNotes8)), XmlInclude(typeof(CalendarOutlook)),
    XmlInclude(typeof(CalendarExchange))]
    public abstract class CalendarBase : AppBase
    {
        /// <summary>
        /// Loaded items; replaced by a fresh list on forced Disconnect and sorted by name after a
        /// successful load.
        /// </summary>
        protected List<CalendarItem> entries;
        /// <summary>
        /// Items that override an occurrence of a recurring item, gathered through AddException
        /// during one GetEntries run and emptied at its end.
        /// </summary>
        private List<CalendarItem> exceptions;
        /// <summary>
        /// True only after the last GetEntries succeeded; SerializeEntries writes nothing and
        /// Disconnect returns false while this decides it.
        /// </summary>
        protected bool gotEntries;
        protected Exception connectEx;
        protected Exception testEx;

        public abstract bool TestConnectivity(string Server, string Account, string Password);

        public bool GotEntries { get { return gotEntries; } }

        [XmlIgnore]
        public CalendarType CalendarType { get; set; }
        [XmlAttribute]
        public string Server { get; set; }
        [XmlAttribute]
        public string Account { get; set; }
        string password;
        [XmlAttribute]
        public string Password
        {
            get { return password; }
            set
            {
                // Changing the stored password drops the decrypted copy and the connected flag, so
                // the next Connect decrypts the new value again.
                password = value;
                PasswordText = null;
                Connected = false;
            }
        }
        [XmlIgnore]
        internal string PasswordText;

        [XmlIgnore]
        public string Name { get { return ToString(); } }
        [XmlIgnore]
        public bool Connected { get; set; }

        [XmlIgnore]
        public Exception ConnectException { get { return connectEx; } }
        [XmlIgnore]
        public Exception TestException { get { return testEx; } }

        [XmlIgnore]
        public virtual bool SyncRepetitions { get { return false; } }

        /// <summary>
        /// Prepares a new exception list first, so AddException should only be called while
        /// GetEntriesInternal runs; before the first GetEntries that list is null.
        /// </summary>
        public bool GetEntries(ItemOptions Options, int SyncBack, int SyncForward)
        {
            exceptions = new List<CalendarItem>();

            // The month-count overload is tried first; the date-range overload is used only when
            // it returns false.
            gotEntries = GetEntriesInternal(Options, SyncBack, SyncForward);
            if (!gotEntries)
            {
                DateTime from = getPeriod(-SyncBack);
                DateTime to = getPeriod(SyncForward);
                // With SyncBack 2 and SyncForward 6 the range runs from today's date at midnight
                // minus two months to plus six months.
                gotEntries = GetEntriesInternal(Options, from, to);
            }
            
            // merge exceptions into results
            foreach (CalendarItem e in exceptions)
            {
                // An exception item replaces the entry with the same Ref and the same FirstDate at
                // the same index, so order is kept until the sort; exceptions with no match are
                // dropped.
                CalendarItem source = Find(e.Ref, e.FirstDate);
                if (source != null)
                {
                    int index = entries.IndexOf(source);
                    entries.RemoveAt(index);
                    entries.Insert(index, e);
                }
            }
            exceptions.Clear();

            if (gotEntries)
                entries.Sort(new CalendarItemNameComparer());

            return gotEntries;
        }
        protected virtual bool GetEntriesInternal(ItemOptions Options, int SyncBack, int SyncForward)
        {
            return false;
        }
        protected virtual bool GetEntriesInternal(ItemOptions Options, DateTime PeriodFrom, DateTime PeriodTo)
        {
            return false;
        }
        public virtual void SetDefaults()
        {
        }
        public virtual string Information { get { return ""; } }
        public bool HasInformation { get { return !String.IsNullOrEmpty(Information); } }

        public CalendarBase()
        {
            log.Write(LogLevel.Trace, GetType().ToString());
            CalendarType = CalendarType.Undefined;
            entries = new List<CalendarItem>();
        }

        public virtual bool Connect()
        {
            connectEx = null;
            // Decryption runs only when no plain text is cached; the Password setter clears the
            // cache so a changed password is picked up.
            if (String.IsNullOrEmpty(PasswordText))
            {
                // With no encryption provider the stored password is used as plain text.
                if (App.EncryptionProvider == null)
                    PasswordText = Password;
                else
                    PasswordText = App.EncryptionProvider.Decrypt(Password);
            }
                
            return true;
        }

        public virtual bool Disconnect(bool Force)
        {
            if (Force)
            {
                // Only a forced disconnect discards loaded items; without it the result reports
                // whether any entries are still loaded.
                entries = new List<CalendarItem>();
                gotEntries = false;
            }
            return !gotEntries;
        }

        public virtual CalendarItem CreateItem()
        {
            return new CalendarItem();
        }

        /// <summary>
        /// The copy gets a new Id and no recurrence info, keeps the source's Ref and EntryObject,
        /// and holds only the one given event time, so it stands for a single occurrence.
        /// </summary>
        public virtual CalendarItem CreateRepetition(CalendarItem Source, EventTime Time)
        {
            CalendarItem repetition = CreateItem();
            Source.CopyTo(repetition, true);

            repetition.Id = Guid.NewGuid();
            repetition.RecurInfo = null;
            repetition.Ref = Source.Ref;
            repetition.EntryObject = Source.EntryObject;
            
            repetition.EventTimes.Clear();
            repetition.EventTimes.Add(Time);
            repetition.IsRepetition = true;

            return repetition;
        }

        public CalendarItem AddException(CalendarItem Item)
        {
            exceptions.Add(Item);
            return Item;
        }
        public CalendarItem AddItem(CalendarItem Item)
        {
            entries.Add(Item);
            return Item;
        }

        public CalendarItem AddFromItem(CalendarItem Source)
        {
            // CreateItem is used so a subclass gets its own item type before the source values are
            // copied in.
            CalendarItem item = log.Wrap(CreateItem()) as CalendarItem;
            Source.CopyTo(item, true);
            return AddItem(item);
        }
        protected DateTime getPeriod(int offset)
        {
            // Starts from today's date at midnight; AddMonths clamps the day, so the 31st moved
            // one month into a 30-day month lands on the 30th.
            DateTime d = DateTime.Now.Date;
            return d.AddMonths(offset);
        }

        public bool IsValid
        {
            get
            {
                // A CalendarDummy is never valid; any other calendar needs both Server and Account
                // non-empty.
                if (this is CalendarDummy)
                    return false;
                Console.WriteLine("Name={0} Server={1} Account={2}", Name, Server, Account);
 
               return (!String.IsNullOrEmpty(Server)
                    && !String.IsNullOrEmpty(Account));
            }
        }
        public virtual void Save(UpdateStats Stats)
        {
            log.WriteFormat(LogLevel.Information, "{1} entries to process, {2} dirty", GetType().ToString(), Entries.Count, DirtyCount);
            // With nothing dirty the method returns before SaveBegin, so SaveBegin and SaveEnd are
            // not called at all.
            if (DirtyCount == 0)
                return;

            SaveBegin();
            foreach (CalendarItem item in entries)
            {
                // Items are checked in this order: clean items are skipped, repetitions are
                // skipped unless the calendar syncs them, then insert, delete, and otherwise
                // update.
                if (!item.IsDirty)
                    log.WriteFormat(LogLevel.Information, "Ignoring - IsDirty={1} {2}", GetType().ToString(), item.IsDirty, item);
                else if (item.IsRepetition && !SyncRepetitions)
                    log.WriteFormat(LogLevel.Information, "Ignoring - IsRepetition={1} {2}", GetType().ToString(), item.IsRepetition, item);
                else if (item.IsInserting)
                {
                    try
                    {
                        // A counter goes up only when the hook returns true; the base hooks return
                        // false, so nothing is counted unless a subclass overrides them.
                        if (SaveInsert(item))
                            Stats.Inserted++;
                    }
                    catch (Exception e)
                    {
                        log.WriteFormat(LogLevel.Error, "Insert error for {0}: {1}", item.Id, e.Message);
                        Stats.Errors++;
                        Stats.Messages.Add(e.Message);
                    }
                }
                else if (item.IsDeleting)
                {
                    try
                    {
                        if (SaveDelete(item))
                            Stats.Deleted++;
                    }
                    catch (Exception e)
                    {
                        log.WriteFormat(LogLevel.Error, "Delete error for {0}: {1}", item.Id, e.Message);
                        Stats.Errors++;
                        Stats.Messages.Add(e.Message);
                    }
                }
                else
                {
                    try
                    {
                        if (SaveUpdate(item))
                            Stats.Updated++;
                    }
                    catch (Exception e)
                    {
                        log.WriteFormat(LogLevel.Error, "Update error for {0}: {1}", item.Id, e.Message);
                        Stats.Errors++;
                        Stats.Messages.Add(e.Message);
                    }
                }
            }
            SaveEnd(Stats);
        }
        protected virtual void SaveBegin()
        {
            log.Write();
        }
        protected virtual UpdateStats SaveEnd(UpdateStats Stats)
        {
            log.Write();
            return Stats;
        }
        protected virtual bool SaveUpdate(CalendarItem item)
        {
            log.Write(LogLevel.Trace, item);
            return false;
        }
        protected virtual bool SaveDelete(CalendarItem item)
        {
            log.Write(LogLevel.Trace, item);
            return false;
        }
        protected virtual bool SaveInsert(CalendarItem item)
        {
            log.Write(LogLevel.Trace, item);
            return false;
        }
        public virtual void SerializeEntries(System.Xml.XmlWriter Writer)
        {
            if (!gotEntries)
                return;

            // artificial root element
            Writer.WriteStartElement("ArrayOfCalendarItem");

            try
            {
                foreach (CalendarItem item in entries)
                {
                    // serialization will be done according to
                    // the exact type (not as base type case)
                    XmlSerializer s = new XmlSerializer(item.GetType());
                    s.Serialize(Writer, item);
                }
            }
            catch (System.IO.FileNotFoundException fnf)
            {
                log.Write(LogLevel.Error, "Microsoft.Net 3.5 not available", fnf);
            }
            catch (Exception ex)
            {
                // artificially add an exception entry into the output
                ExceptionHandler.WriteXml(Writer, ex, GetType().ToString(), null);
            }
            // Runs after either catch as well, so the artificial root element is always closed.
            Writer.WriteEndElement();
        }
        public void SyncItem(CalendarItem Item)
        {
        }

     
        /// <summary>
        /// Counts by a full scan of entries on each read; Save reads it twice.
        /// </summary>
        public int DirtyCount
        {
            get
            {
                int cnt = 0;
                foreach (CalendarItem item in entries)
                    if (item.IsDirty)
                        cnt++;
                return cnt;
            }
        }

        public CalendarItem Find(Guid Id)
        {
            // An empty Guid never matches, so the scan is skipped.
            if (Id == Guid.Empty)
                return null;

            foreach (CalendarItem item in entries)
            {
                if (item.Id.Equals(Id))
                    return item;
            }
            return null;
        }
        [XmlIgnore]
        public List<CalendarItem> Entries { get { return entries; } }
        
        public CalendarItem Find(string Ref)
        {
            foreach (CalendarItem item in entries)
            {
                // Ref must not be null; the comparison is called on it, not on the item's Ref.
                if (Ref.Equals(item.Ref, StringComparison.InvariantCulture))
                    return item;
            }
            return null;
        }

        public CalendarItem Find(string Ref, DateTime When)
        {
            foreach (CalendarItem item in entries)
            {
                // The date must equal FirstDate exactly, ticks included, for an item to match.
                if (Ref.Equals(item.Ref, StringComparison.InvariantCulture)
                  && When.Equals(item.FirstDate))
                    return item;
            }
            return null;
        }

        public override AppBase CopyTo(AppBase Destination)
        {
            CalendarBase base2 = (CalendarBase)base.CopyTo(Destination);

            base2.Server = Server;
            base2.Account = Account;
            // Assigning through the setter also clears the destination's decrypted password and
            // connected flag.
            base2.Password = Password;

            return base2;
        }

        static Loggers log = LogManager.GetLoggers();
    }
}
