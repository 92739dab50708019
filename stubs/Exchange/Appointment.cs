// Stand-in for the EWS Managed API's Appointment, kept in STUB_DATA/exchange.xml, see
// README.md: Stand-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Stubs;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Appointment
    {
        internal const string File = "exchange.xml";

        ExchangeService service;
        Dictionary<string, object> extended = new Dictionary<string, object>();

        public ItemId Id { get; private set; }
        public string Subject { get; set; }
        public MessageBody Body { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsRecurring { get; private set; }
        public Recurrence Recurrence { get; set; }
        public AttendeeCollection RequiredAttendees { get; private set; }
        public AttendeeCollection OptionalAttendees { get; private set; }

        public Appointment(ExchangeService service)
        {
            this.service = service;
            Body = "";
            RequiredAttendees = new AttendeeCollection();
            OptionalAttendees = new AttendeeCollection();
        }

        /// <summary>
        /// The master is found by cutting the occurrence id at ':' and reading that id from the
        /// data file, whereas EWS asks the server for the series master.
        /// </summary>
        public static Appointment BindToRecurringMaster(ExchangeService service, ItemId occurrenceId)
        {
            Appointment master = new Appointment(service) { Id = new ItemId(occurrenceId.UniqueId.Split(':')[0]) };
            master.Load(null);
            return master;
        }

        /// <summary>Reads the item again from the mailbox; an occurrence keeps its own times.</summary>
        public void Load(PropertySet propertySet)
        {
            // The property set is ignored and every stored property is read, whereas EWS loads
            // only the properties the set names.
            lock (StubData.Lock)
            {
                Appointment stored = find(StubData.Load(File, "exchange"), Id.UniqueId.Split(':')[0]);
                if (stored == null)
                    throw new ServiceRequestException("The specified object was not found in the store.");
                Subject = stored.Subject;
                Body = stored.Body;
                Location = stored.Location;
                extended = stored.extended;
                RequiredAttendees = stored.RequiredAttendees;
                OptionalAttendees = stored.OptionalAttendees;
                if (!IsRecurring)
                {
                    Start = stored.Start;
                    End = stored.End;
                    Recurrence = stored.Recurrence;
                }
            }
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            extended[extendedPropertyDefinition.Name] = value;
        }

        /// <summary>
        /// Only extended properties are found here; any other property definition gives false,
        /// unlike EWS, where any loaded property can be read.
        /// </summary>
        public bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T value)
        {
            object found;
            value = default(T);
            ExtendedPropertyDefinition definition = propertyDefinition as ExtendedPropertyDefinition;
            if (definition == null || !extended.TryGetValue(definition.Name, out found))
                return false;
            value = (T)Convert.ChangeType(found, typeof(T));
            return true;
        }

        public void Save(SendInvitationsMode sendInvitationsMode)
        {
            // The send mode is ignored and no invitations go out, whereas EWS sends meeting
            // requests as the mode says.
            Id = new ItemId(Guid.NewGuid().ToString("N"));
            store(false, true);
        }

        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            store(false, false);
        }

        public void Delete(DeleteMode deleteMode)
        {
            // The delete mode is ignored and the element is simply removed from the data file,
            // whereas EWS may move the item to Deleted Items or soft-delete it, depending on the
            // mode.
            store(true, false);
        }

        void store(bool delete, bool insert)
        {
            lock (StubData.Lock)
            {
                XmlDocument doc = StubData.Load(File, "exchange");
                XmlElement mailbox = service.Mailbox(doc);
                XmlElement existing = mailbox.GetElementsByTagName("appointment").OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("id") == Id.UniqueId);
                if (existing != null)
                    mailbox.RemoveChild(existing);
                else if (!insert)
                    throw new ServiceRequestException("The specified object was not found in the store.");
                if (!delete)
                    mailbox.AppendChild(save(doc));
                StubData.Save(doc, File);
            }
        }

        Appointment find(XmlDocument doc, string id)
        {
            XmlElement e = service.Mailbox(doc).GetElementsByTagName("appointment").OfType<XmlElement>().FirstOrDefault(a => a.GetAttribute("id") == id);
            return e == null ? null : Load(service, e);
        }

        internal static Appointment Occurrence(Appointment master, DateTime start, TimeSpan length)
        {
            Appointment a = new Appointment(master.service) { Id = new ItemId(master.Id.UniqueId + ":" + start.Ticks), IsRecurring = true };
            a.Subject = master.Subject;
            a.Body = master.Body;
            a.Location = master.Location;
            a.extended = master.extended;
            a.RequiredAttendees = master.RequiredAttendees;
            a.OptionalAttendees = master.OptionalAttendees;
            a.Start = start;
            a.End = start + length;
            return a;
        }

        internal static Appointment Load(ExchangeService service, XmlElement e)
        {
            Appointment a = new Appointment(service);
            a.Id = new ItemId(e.GetAttribute("id"));
            a.Subject = e.GetAttribute("subject");
            a.Location = e.GetAttribute("location");
            a.Start = StubData.Date(e.GetAttribute("start"));
            a.End = StubData.Date(e.GetAttribute("end"));
            foreach (XmlElement c in e.ChildNodes.OfType<XmlElement>())
            {
                switch (c.Name)
                {
                    case "body": a.Body = c.InnerText; break;
                    case "property": a.extended[c.GetAttribute("name")] = c.GetAttribute("value"); break;
                    case "attendee":
                        Attendee attendee = (c.GetAttribute("kind") == "optional" ? a.OptionalAttendees : a.RequiredAttendees).Add(c.GetAttribute("address"));
                        if (c.HasAttribute("response"))
                            attendee.ResponseType = (MeetingResponseType)Enum.Parse(typeof(MeetingResponseType), c.GetAttribute("response"));
                        break;
                    case "recurrence": a.Recurrence = loadRecurrence(c); break;
                }
            }
            return a;
        }

        XmlElement save(XmlDocument doc)
        {
            XmlElement e = doc.CreateElement("appointment");
            e.SetAttribute("id", Id.UniqueId);
            e.SetAttribute("subject", Subject ?? "");
            e.SetAttribute("location", Location ?? "");
            e.SetAttribute("start", StubData.Text(Start));
            e.SetAttribute("end", StubData.Text(End));
            XmlElement body = doc.CreateElement("body");
            body.InnerText = Body == null ? "" : Body.Text ?? "";
            e.AppendChild(body);
            foreach (var p in extended)
            {
                XmlElement c = doc.CreateElement("property");
                c.SetAttribute("name", p.Key);
                c.SetAttribute("value", Convert.ToString(p.Value));
                e.AppendChild(c);
            }
            saveAttendees(e, RequiredAttendees, "required");
            saveAttendees(e, OptionalAttendees, "optional");
            if (Recurrence != null)
                e.AppendChild(saveRecurrence(doc, Recurrence));
            return e;
        }

        static void saveAttendees(XmlElement e, AttendeeCollection attendees, string kind)
        {
            foreach (Attendee attendee in attendees)
            {
                XmlElement c = e.OwnerDocument.CreateElement("attendee");
                c.SetAttribute("kind", kind);
                c.SetAttribute("address", attendee.Address);
                if (attendee.ResponseType.HasValue)
                    c.SetAttribute("response", attendee.ResponseType.ToString());
                e.AppendChild(c);
            }
        }

        static Recurrence loadRecurrence(XmlElement c)
        {
            Recurrence r = (Recurrence)Activator.CreateInstance(typeof(Recurrence).GetNestedType(c.GetAttribute("pattern")));
            r.StartDate = c.HasAttribute("start") ? StubData.Date(c.GetAttribute("start")) : DateTime.MinValue;
            if (c.HasAttribute("end")) r.EndDate = StubData.Date(c.GetAttribute("end"));
            if (c.HasAttribute("count")) r.NumberOfOccurrences = int.Parse(c.GetAttribute("count"));
            foreach (XmlAttribute attribute in c.Attributes)
            {
                var property = r.GetType().GetProperty(attribute.Name);
                if (property == null || property.Name.EndsWith("Date") || property.Name == "NumberOfOccurrences")
                    continue;
                if (property.Name == "DaysOfTheWeek")
                    foreach (string day in attribute.Value.Split(' '))
                        ((DayOfTheWeekCollection)property.GetValue(r, null)).Add((DayOfTheWeek)Enum.Parse(typeof(DayOfTheWeek), day));
                else if (property.PropertyType.IsEnum)
                    property.SetValue(r, Enum.Parse(property.PropertyType, attribute.Value), null);
                else
                    property.SetValue(r, int.Parse(attribute.Value), null);
            }
            return r;
        }

        static XmlElement saveRecurrence(XmlDocument doc, Recurrence r)
        {
            XmlElement c = doc.CreateElement("recurrence");
            c.SetAttribute("pattern", r.GetType().Name);
            c.SetAttribute("start", StubData.Text(r.StartDate));
            if (r.EndDate.HasValue) c.SetAttribute("end", StubData.Text(r.EndDate.Value));
            if (r.NumberOfOccurrences.HasValue) c.SetAttribute("count", r.NumberOfOccurrences.ToString());
            foreach (var property in r.GetType().GetProperties())
            {
                if (property.Name.EndsWith("Date") || property.Name == "NumberOfOccurrences")
                    continue;
                object value = property.GetValue(r, null);
                c.SetAttribute(property.Name, value is DayOfTheWeekCollection ? string.Join(" ", ((DayOfTheWeekCollection)value).Select(d => d.ToString()).ToArray()) : value.ToString());
            }
            return c;
        }
    }
}
