/*
 * Wraps a Google Calendar event feed as a calendar source. Connect builds a CalendarService with
 * the account credentials, and GetEntriesInternal queries the configured feed for a date range,
 * paging through its chunks and sorting entries into items and exceptions. Changes go through
 * SaveBegin, then SaveInsert, SaveUpdate or SaveDelete for each item, then SaveEnd. With
 * UpdateInBatch set, the per-item methods only queue entries on the batch feed that SaveBegin
 * creates, and SaveEnd sends them in one request; otherwise each change is sent at once. The
 * service and the first page of the last read are kept in fields, so later saves reuse them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Windows.Forms;

using Google.GData.Calendar;
using Google.GData.Client;
using Google.GData.Extensions;
using Mitano.Common;
using Mitano.Controls;

namespace Mitano.Model
{
    [Serializable]
    public class CalendarGoogle : CalendarBase, IHasAdvancedProperties
    {
        [NonSerialized]
        static Loggers log = LogManager.GetLoggers();

        /// <summary>
        /// The constructor also sets this to true; with DefaultValue(true), XmlSerializer leaves
        /// the attribute out while it is true.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        [System.Xml.Serialization.XmlAttribute]
        public bool UpdateInBatch { get; set; }

        /// <summary>
        /// Set by Connect and also by TestConnectivity, which replaces it with a service built from
        /// the tested credentials.
        /// </summary>
        CalendarService service;
        /// <summary>
        /// Only the first page of the last read; SaveBegin builds the batch feed from it when
        /// present.
        /// </summary>
        EventFeed originalFeed;
        /// <summary>
        /// Collects queued entries between SaveBegin and SaveEnd; addBatch needs SaveBegin to have
        /// created it first.
        /// </summary>
        AtomFeed batchFeed;

        public CalendarGoogle()
        {
            this.UpdateInBatch = true;
            this.CalendarType = Mitano.Model.CalendarType.Google;
            this.SetDefaults();
        }

        public override void SetDefaults()
        {
            this.Server = "http://www.google.com/calendar/feeds/default/private/full";
        }

        public override string ToString()
        {
            return "Google";
        }

        public override bool Connect()
        {
            base.Connect();
            // Any exception from building the service or setting credentials is logged and kept in
            // connectEx, and the return value mirrors Connected.
            try
            {
                service = new CalendarService("CalendarGoogle");
                // enable redirects
                service.RequestFactory.CustomHeaders.Add("X-Redirect-Calendar-Shard: true");
                // Set your credentials:
                service.setUserCredentials(Account, PasswordText);
                Connected = true;
            }
            catch (Exception ex)
            {
                log.Write(LogLevel.Error, ex);
                Connected = false;
                connectEx = ex;
            }
            return Connected;
        }

        public override void SerializeEntries(System.Xml.XmlWriter Writer)
        {
            base.SerializeEntries(Writer);
            Writer.WriteStartElement("Google.Entries");
            try
            {
                foreach (CalendarItemGoogle entry in entries)
                    entry.Entry.SaveToXml(Writer);
            }
            catch(Exception ex)
            {
                log.Write(LogLevel.Error, ex);
            }
            // Runs even after a caught failure, for example an entry that is not a
            // CalendarItemGoogle, so the element nesting in the writer stays balanced.
            Writer.WriteEndElement();
        }

        public override bool TestConnectivity(string Server, string Account, string Password)
        {
            testEx = null;
            try
            {
                // Success means the all-calendars query came back without throwing; any exception
                // is logged, kept in testEx and turned into false.
                service = new CalendarService("TestConnectivity");
                // Set your credentials:
                service.setUserCredentials(Account, Password);
                CalendarQuery query = new CalendarQuery();

                query.Uri = new Uri("http://www.google.com/calendar/feeds/default/allcalendars/full");
                service.Query(query);
                return true;
            }
            catch (Exception ex)
            {
                log.Write(LogLevel.Error, ex);
                testEx = ex;
                return false;
            }
        }

        public EventFeed OriginalFeed { get { return originalFeed; } }
        
        protected override bool GetEntriesInternal(ItemOptions Options, DateTime PeriodFrom, DateTime PeriodTo)
        {
            // Connects lazily; a failed connect makes the read return false instead of throwing.
            if (!Connected && !Connect())
                return false;

            // Entries are rebuilt from scratch on every read.
            entries = new List<CalendarItem>();
            EventQuery query = new EventQuery();
            query.Uri = new Uri(Server);

            query.StartTime = PeriodFrom;
            query.EndTime = PeriodTo;

            // Later pages reuse the same query with its Uri moved to NextChunk; the loop also
            // stops at the first empty page.
            originalFeed = service.Query(query);
            EventFeed feed = originalFeed;
            while (feed != null && feed.Entries.Count > 0)
            {
                foreach (EventEntry entry in feed.Entries)
                {
                    // An entry with an OriginalEvent is a changed instance of a recurring event,
                    // so it is added as an exception rather than as a standalone item.
                    if (entry.OriginalEvent == null)
                        AddItem(new CalendarItemGoogle(entry, Options, PeriodFrom, PeriodTo));
                    else
                        AddException(new CalendarItemGoogle(entry, Options, PeriodFrom, PeriodTo));
                }
                if (feed.NextChunk != null)
                {
                    query.Uri = new Uri(feed.NextChunk);
                    feed = service.Query(query);
                }
                else
                    feed = null;
            }
            return true;
        }

        public override AppBase CopyTo(AppBase Destination)
        {
            var result = base.CopyTo(Destination);
            // UpdateInBatch is copied only when the destination turned out to be a CalendarGoogle;
            // the base copy handles everything else.
            if (result is CalendarGoogle)
                ((CalendarGoogle)result).UpdateInBatch = this.UpdateInBatch;
            return result;
        }

        /// <summary>
        /// Sends one item at once, outside the save cycle: connects if no service exists yet, adds
        /// the account as an invitee, writes the item into its entry and posts it to the Server
        /// feed.
        /// </summary>
        public void Insert(CalendarItemGoogle Item)
        {
            if (service == null)
                Connect();
            Item.AddInvitee(Account, true, false, InviteeStatus.Invited, false);
            Item.Save();
            Uri feedUri = new Uri(Server);
            service.Insert(feedUri, Item.Entry);
        }

        public override CalendarItem CreateItem()
        {
            return new CalendarItemGoogle();
        }

        protected override void SaveBegin()
        {
            base.SaveBegin();
            // When nothing has been read yet, a new feed is built on the all-calendars address
            // with the current service; SaveEnd later posts to that feed's batch address.
            batchFeed = (originalFeed == null)
                ? new AtomFeed(new Uri("http://www.google.com/calendar/feeds/default/allcalendars/full"), service)
                : new AtomFeed(originalFeed);
        }

        protected override UpdateStats SaveEnd(UpdateStats Stats)
        {
            base.SaveEnd(Stats);
            // In direct mode each change was already sent by the per-item methods, so only the
            // stats are returned.
            if (UpdateInBatch == false)
                return Stats;

            // An empty batch sends no request.
            if (batchFeed.Entries.Count == 0)
            {
                log.Write(LogLevel.Information, "Nothing to do");
                return Stats;
            }
            // One request carries every queued entry; results come back per entry and carry the
            // batch id that addBatch set.
            EventFeed returnFeed = (EventFeed)service.Batch(batchFeed, new Uri(batchFeed.Batch));

            foreach (EventEntry entry in returnFeed.Entries)
            {
                log.WriteFormat(LogLevel.Information, "The batch operation with ID {0} ended with code {1} : {2}", entry.BatchData.Id, entry.BatchData.Status.Code, entry.BatchData.Status.Reason);
                // Codes above 299 count as failures, for example 409. The batch id is the item's
                // Guid string, so it is parsed back to find the item for the message text.
                if (Stats != null && entry.BatchData.Status.Code > 299)
                {
                    Stats.Errors++;
                    var item = Find(new Guid(entry.BatchData.Id));
                    Stats.Messages.Add(string.Format("Reason: {0}, Item: {1}", entry.BatchData.Status.Reason, item == null ? "Cannot find item" : item.ToString(ItemFormat.Verbose)));
                }
            }
            return Stats;
        }

        protected override bool SaveInsert(CalendarItem Item)
        {
            base.SaveInsert(Item);
            CalendarItemGoogle gitem = Item as CalendarItemGoogle;
            // The account is added as an invitee before Save, so the entry that is written out
            // includes it.
            gitem.AddInvitee(Account, true, false, InviteeStatus.Invited, false);
            gitem.Save();
            // In batch mode the entry is only queued under the item's Id, and SaveEnd sends it
            // later.
            if (UpdateInBatch == true)
                addBatch(gitem.Id.ToString(), gitem.Entry, Google.GData.Client.GDataBatchOperationType.insert);
            else
            {
                Uri feedUri = new Uri(Server);
                service.Insert(feedUri, gitem.Entry);
            }
            return true;
        }

        protected override bool SaveUpdate(CalendarItem Item)
        {
            base.SaveUpdate(Item);
            CalendarItemGoogle gitem = Item as CalendarItemGoogle;
            gitem.AddInvitee(Account, true, false, InviteeStatus.Invited, false);
            gitem.Save();
            if (UpdateInBatch == true)
                addBatch(gitem.Id.ToString(), gitem.Entry, Google.GData.Client.GDataBatchOperationType.update);
            else
                gitem.Entry.Update();
            return true;
        }

        protected override bool SaveDelete(CalendarItem Item)
        {
            // Unlike insert and update, no invitee is added before a delete.
            base.SaveDelete(Item);
            CalendarItemGoogle gitem = Item as CalendarItemGoogle;
            gitem.Save();
            if (UpdateInBatch == true)
                addBatch(gitem.Id.ToString(), gitem.Entry, Google.GData.Client.GDataBatchOperationType.delete);
            else
                gitem.Entry.Delete();
            return true;
        }

        void addBatch(string id, EventEntry entry, GDataBatchOperationType type)
        {
            // The id and operation type travel with the entry, so SaveEnd can match each result to
            // its item.
            entry.BatchData = new GDataBatchEntryData(id, type);
            batchFeed.Entries.Add(entry);
        }

        internal void writeLog(LogLevel Level, object Sender, object Message)
        {
            string xml = "";
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                var writer = new XmlWriterLazy(sb);
                BridgeDotNet.Model.DataContractSerializerBridge.Serialize(writer, Sender);
                xml = sb.ToString();
            }
            catch (Exception ex)
            {
                // If serialization throws, the exception text is logged in place of the XML, so
                // the log line is still written.
                xml = ExceptionHandler.ToString(ex);
            }
            log.WriteFormat(Level, "{0}: {1}\n{2}", Sender.GetType().ToString(), Message, xml);
        }

        public Control GetAdvancedControl(object Source)
        {
            // Builds a new AdvancedGoogle control around the given source on every call.
            return new AdvancedGoogle(Source);
        }
    }
}
