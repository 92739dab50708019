// Stand-in for Google.GData.Calendar and the Google Calendar service behind it (the members
// RalraNia calls), see README.md: Stand-ins. Events live in STUB_DATA/google.xml, per account
// and feed address; the fixed google.com addresses are never contacted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Google.GData.Client;
using Google.GData.Extensions;
using Stubs;

namespace Google.GData.Calendar
{
    public class GCalSyncEvent
    {
        public string Value { get; set; }
        public GCalSyncEvent(string Value) { this.Value = Value; }
    }

    public class GCalUid
    {
        public string Value { get; set; }
        public GCalUid(string Value) { this.Value = Value; }
    }

    /// <summary>Marks an entry as a changed instance of a repeating event.</summary>
    public class OriginalEvent
    {
        public string IdOriginal { get; set; }
    }

    public class CalendarQuery
    {
        public Uri Uri { get; set; }
    }

    public class EventQuery
    {
        public Uri Uri { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class CalendarFeed : AtomFeed
    {
        public CalendarFeed(Uri uriBase, CalendarService service) : base(uriBase, service) { }
    }

    public class EventFeed : AtomFeed
    {
        public EventFeed(Uri uriBase, CalendarService service) : base(uriBase, service) { }
    }

    public class EventEntry : AtomEntry
    {
        public class EventStatus
        {
            public string Value { get; set; }
            public EventStatus(string Value) { this.Value = Value; }
        }

        public GCalSyncEvent SyncEvent { get; set; }
        public GCalUid Uid { get; set; }
        public EventStatus Status { get; set; }
        public ExtensionCollection<Where> Locations { get; private set; }
        public ExtensionCollection<When> Times { get; private set; }
        public ExtensionCollection<Reminder> Reminders { get; private set; }
        public ExtensionCollection<Who> Participants { get; private set; }
        public Recurrence Recurrence { get; set; }
        public OriginalEvent OriginalEvent { get; set; }

        internal CalendarService Service;
        internal string Feed;

        public EventEntry()
        {
            Locations = new ExtensionCollection<Where>();
            Times = new ExtensionCollection<When>();
            Reminders = new ExtensionCollection<Reminder>();
            Participants = new ExtensionCollection<Who>();
        }

        /// <summary>Writes the entry back to the service it was read from.</summary>
        public void Update()
        {
            Service.Store(Feed, this, GDataBatchOperationType.update);
        }

        public void Delete()
        {
            Service.Store(Feed, this, GDataBatchOperationType.delete);
        }

        public void SaveToXml(XmlWriter Writer)
        {
            // The entry is written as this stub's own compact element with attributes, the form
            // google.xml uses, not as the Atom entry with gd: child elements that the library
            // writes.
            Writer.WriteStartElement("entry");
            attr(Writer, "id", Id);
            attr(Writer, "uid", Uid == null ? null : Uid.Value);
            attr(Writer, "title", Title.Text);
            attr(Writer, "status", Status == null ? null : Status.Value);
            attr(Writer, "syncEvent", SyncEvent == null ? null : SyncEvent.Value);
            attr(Writer, "originalEvent", OriginalEvent == null ? null : OriginalEvent.IdOriginal ?? "");
            if (!string.IsNullOrEmpty(Content.Content))
                Writer.WriteElementString("content", Content.Content);
            if (Recurrence != null)
                Writer.WriteElementString("recurrence", Recurrence.Value);
            foreach (Where where in Locations)
            {
                Writer.WriteStartElement("where");
                attr(Writer, "valueString", where.ValueString);
                Writer.WriteEndElement();
            }
            foreach (When when in Times)
            {
                Writer.WriteStartElement("when");
                attr(Writer, "startTime", StubData.Text(when.StartTime));
                attr(Writer, "endTime", StubData.Text(when.EndTime));
                foreach (Reminder reminder in when.Reminders)
                    saveReminder(Writer, reminder);
                Writer.WriteEndElement();
            }
            foreach (Reminder reminder in Reminders)
                saveReminder(Writer, reminder);
            foreach (Who who in Participants)
            {
                Writer.WriteStartElement("who");
                attr(Writer, "email", who.Email);
                attr(Writer, "rel", who.Rel);
                attr(Writer, "attendeeType", who.Attendee_Type == null ? null : who.Attendee_Type.Value);
                attr(Writer, "attendeeStatus", who.Attendee_Status == null ? null : who.Attendee_Status.Value);
                Writer.WriteEndElement();
            }
            foreach (IExtensionElementFactory element in ExtensionElements)
                element.Save(Writer);
            Writer.WriteEndElement();
        }

        static void attr(XmlWriter Writer, string Name, string Value)
        {
            if (Value != null)
                Writer.WriteAttributeString(Name, Value);
        }

        static void saveReminder(XmlWriter Writer, Reminder reminder)
        {
            Writer.WriteStartElement("reminder");
            attr(Writer, "minutes", reminder.Minutes.ToString());
            attr(Writer, "hours", reminder.Hours.ToString());
            attr(Writer, "days", reminder.Days.ToString());
            attr(Writer, "method", reminder.Method.ToString());
            Writer.WriteEndElement();
        }

        internal static EventEntry Load(XmlElement Element)
        {
            EventEntry entry = new EventEntry();
            entry.Id = StubData.Attr(Element, "id");
            entry.Uid = new GCalUid(StubData.Attr(Element, "uid") ?? entry.Id);
            entry.Title.Text = StubData.Attr(Element, "title") ?? "";
            string value = StubData.Attr(Element, "status");
            if (value != null) entry.Status = new EventStatus(value);
            value = StubData.Attr(Element, "syncEvent");
            if (value != null) entry.SyncEvent = new GCalSyncEvent(value);
            value = StubData.Attr(Element, "originalEvent");
            if (value != null) entry.OriginalEvent = new OriginalEvent { IdOriginal = value };
            foreach (XmlElement e in Element.ChildNodes.OfType<XmlElement>())
            {
                switch (e.Name)
                {
                    case "content": entry.Content.Content = e.InnerText; break;
                    case "recurrence": entry.Recurrence = new Recurrence { Value = e.InnerText }; break;
                    case "where": entry.Locations.Add(new Where { ValueString = StubData.Attr(e, "valueString") }); break;
                    case "reminder": entry.Reminders.Add(loadReminder(e)); break;
                    case "extendedProperty": entry.ExtensionElements.Add(new ExtendedProperty { Name = e.GetAttribute("name"), Value = e.GetAttribute("value") }); break;
                    case "when":
                        When when = new When { StartTime = StubData.Date(e.GetAttribute("startTime")), EndTime = StubData.Date(e.GetAttribute("endTime")) };
                        foreach (XmlElement r in e.GetElementsByTagName("reminder"))
                            when.Reminders.Add(loadReminder(r));
                        entry.Times.Add(when);
                        break;
                    case "who":
                        Who who = new Who { Email = e.GetAttribute("email"), Rel = StubData.Attr(e, "rel") };
                        if (e.HasAttribute("attendeeType")) who.Attendee_Type = new Who.AttendeeType { Value = e.GetAttribute("attendeeType") };
                        if (e.HasAttribute("attendeeStatus")) who.Attendee_Status = new Who.AttendeeStatus { Value = e.GetAttribute("attendeeStatus") };
                        entry.Participants.Add(who);
                        break;
                }
            }
            return entry;
        }

        static Reminder loadReminder(XmlElement e)
        {
            Reminder reminder = new Reminder();
            reminder.Minutes = int.Parse("0" + e.GetAttribute("minutes"));
            reminder.Hours = int.Parse("0" + e.GetAttribute("hours"));
            reminder.Days = int.Parse("0" + e.GetAttribute("days"));
            reminder.Method = e.HasAttribute("method") ? (Reminder.ReminderMethod)Enum.Parse(typeof(Reminder.ReminderMethod), e.GetAttribute("method")) : Reminder.ReminderMethod.alert;
            return reminder;
        }
    }

    /// <summary>
    /// The calendar service: an account in google.xml signs in with its password (where the file
    /// names one); its feeds hold the entries, read a page at a time.
    /// </summary>
    public class CalendarService
    {
        const string File = "google.xml";
        const int PageSize = 25;

        string user;
        string password;

        public GDataRequestFactory RequestFactory { get; private set; }

        public CalendarService(string applicationName)
        {
            // The application name is ignored here; the library hands it to its request factory,
            // which sends it with each request.
            RequestFactory = new GDataRequestFactory();
        }

        public void setUserCredentials(string username, string password)
        {
            this.user = username;
            this.password = password;
        }

        public CalendarFeed Query(CalendarQuery query)
        {
            CalendarFeed result = new CalendarFeed(query.Uri, this);
            lock (StubData.Lock)
            {
                // Each calendar is returned as an entry whose only content is its feed address as
                // the title; the library's calendar list returns calendar entries titled with the
                // calendars' names and carrying their links and other fields.
                foreach (XmlElement feed in account(StubData.Load(File, "google")).GetElementsByTagName("feed"))
                    result.Entries.Add(new AtomEntry { Title = new AtomTextConstruct { Text = feed.GetAttribute("url") } });
            }
            return result;
        }

        public EventFeed Query(EventQuery query)
        {
            string key = feedKey(query.Uri);
            EventFeed result = new EventFeed(query.Uri, this);
            int start = 1;
            foreach (string part in query.Uri.Query.TrimStart('?').Split('&'))
                if (part.StartsWith("start-index="))
                    start = int.Parse(part.Substring("start-index=".Length));

            List<EventEntry> found = new List<EventEntry>();
            lock (StubData.Lock)
            {
                XmlElement feed = findFeed(account(StubData.Load(File, "google")), key, false);
                if (feed != null)
                    foreach (XmlElement e in feed.GetElementsByTagName("entry"))
                    {
                        EventEntry entry = EventEntry.Load(e);
                        if (entry.Times.Any(t => (query.EndTime == DateTime.MinValue || t.StartTime < query.EndTime) && t.EndTime > query.StartTime))
                            found.Add(entry);
                    }
            }
            foreach (EventEntry entry in found.OrderBy(e => e.Times.Min(t => t.StartTime)).Skip(start - 1).Take(PageSize))
            {
                entry.Service = this;
                entry.Feed = key;
                result.Entries.Add(entry);
            }
            if (start - 1 + PageSize < found.Count)
                result.NextChunk = query.Uri.GetLeftPart(UriPartial.Path) + "?start-index=" + (start + PageSize);
            return result;
        }

        public EventEntry Insert(Uri feedUri, EventEntry entry)
        {
            // The caller's own entry object comes back with a new Id; the library instead returns
            // a fresh entry parsed from the server's answer.
            Store(feedKey(feedUri), entry, GDataBatchOperationType.insert);
            return entry;
        }

        /// <summary>Applies each entry's operation; each returned entry carries its status.</summary>
        public AtomFeed Batch(AtomFeed feed, Uri batchUri)
        {
            string address = batchUri.GetLeftPart(UriPartial.Path);
            if (address.EndsWith("/batch"))
                address = address.Substring(0, address.Length - "/batch".Length);
            EventFeed result = new EventFeed(batchUri, this);
            foreach (EventEntry entry in feed.Entries)
            {
                GDataBatchEntryData data = new GDataBatchEntryData(entry.BatchData.Id, entry.BatchData.Type);
                try
                {
                    Store(feedKey(new Uri(address)), entry, entry.BatchData.Type);
                    data.Status.Code = entry.BatchData.Type == GDataBatchOperationType.insert ? 201 : 200;
                    data.Status.Reason = entry.BatchData.Type == GDataBatchOperationType.insert ? "Created" : "Success";
                }
                catch (InvalidCredentialsException)
                {
                    throw;
                }
                catch (GDataRequestException ex)
                {
                    data.Status.Code = 404;
                    data.Status.Reason = ex.Message;
                }
                EventEntry answer = new EventEntry { Id = entry.Id, BatchData = data };
                result.Entries.Add(answer);
            }
            return result;
        }

        internal void Store(string Feed, EventEntry Entry, GDataBatchOperationType Operation)
        {
            lock (StubData.Lock)
            {
                XmlDocument doc = StubData.Load(File, "google");
                XmlElement feed = findFeed(account(doc), Feed, true);
                XmlElement existing = null;
                foreach (XmlElement e in feed.GetElementsByTagName("entry"))
                    if (Entry.Id != null && e.GetAttribute("id") == Entry.Id)
                        existing = e;

                if (Operation == GDataBatchOperationType.insert)
                {
                    Entry.Id = Guid.NewGuid().ToString("N");
                    if (Entry.Uid == null)
                        Entry.Uid = new GCalUid(Entry.Id);
                }
                else if (existing == null)
                    throw new GDataRequestException("Execution of request failed: (404) Not Found");

                if (existing != null)
                    feed.RemoveChild(existing);
                if (Operation != GDataBatchOperationType.delete)
                {
                    XmlDocumentFragment fragment = doc.CreateDocumentFragment();
                    using (XmlWriter writer = fragment.CreateNavigator().AppendChild())
                        Entry.SaveToXml(writer);
                    feed.AppendChild(fragment);
                }
                Entry.Service = this;
                Entry.Feed = Feed;
                StubData.Save(doc, File);
            }
        }

        XmlElement account(XmlDocument doc)
        {
            foreach (XmlElement a in doc.DocumentElement.GetElementsByTagName("account"))
                if (string.Equals(a.GetAttribute("email"), user, StringComparison.OrdinalIgnoreCase)
                    && (!a.HasAttribute("password") || a.GetAttribute("password") == password))
                    return a;
            throw new InvalidCredentialsException("Invalid credentials");
        }

        /// <summary>A feed is known by its address, "default" standing for the signed-in account.</summary>
        string feedKey(Uri uri)
        {
            return uri.GetLeftPart(UriPartial.Path).ToLowerInvariant().Replace("/feeds/default/", "/feeds/" + user.ToLowerInvariant() + "/");
        }

        XmlElement findFeed(XmlElement account, string key, bool create)
        {
            foreach (XmlElement f in account.GetElementsByTagName("feed"))
                if (feedKey(new Uri(f.GetAttribute("url"))) == key)
                    return f;
            if (!create)
                return null;
            XmlElement feed = account.OwnerDocument.CreateElement("feed");
            feed.SetAttribute("url", key);
            account.AppendChild(feed);
            return feed;
        }
    }
}
