// Stand-in for Microsoft.Office.Interop.Outlook and the running Outlook (the members RalraNia
// calls), see README.md: Stand-ins. The default profile's calendar folder lives in
// STUB_DATA/outlook.xml; without that file there is no profile.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Stubs;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderCalendar = 9 }
    public enum OlItemType { olAppointmentItem = 1 }
    public enum OlUserPropertyType { olText = 1 }
    public enum OlMeetingStatus { olNonMeeting = 0, olMeeting = 1, olMeetingReceived = 3, olMeetingCanceled = 5, olMeetingReceivedAndCanceled = 7 }
    public enum OlResponseStatus { olResponseNone = 0, olResponseOrganized = 1, olResponseTentative = 2, olResponseAccepted = 3, olResponseDeclined = 4, olResponseNotResponded = 5 }

    public class Application
    {
        internal const string File = "outlook.xml";

        public NameSpace GetNamespace(string Type)
        {
            // In this stub a missing outlook.xml in the stub-data folder throws as a missing
            // profile, and the Type argument is ignored, where Outlook accepts only "MAPI".
            if (!System.IO.File.Exists(System.IO.Path.Combine(StubData.Folder, File)))
                throw new System.Exception("Outlook has no default profile.");
            return new NameSpace();
        }

        public object CreateItem(OlItemType ItemType)
        {
            // The item type is ignored; the new item has no EntryID until Save writes it into
            // outlook.xml.
            return new AppointmentItem(null);
        }
    }

    public class NameSpace
    {
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return new MAPIFolder();
        }
    }

    public class MAPIFolder
    {
        public Items Items
        {
            get
            {
                // Each read of Items parses outlook.xml anew and gives a fixed list, unlike
                // Outlook's live collection: items saved or deleted later do not show in an Items
                // already fetched.
                lock (StubData.Lock)
                    return new Items(StubData.Load(Application.File, "outlook").DocumentElement.GetElementsByTagName("appointment")
                        .OfType<XmlElement>().Select(e => new AppointmentItem(e)).ToList());
            }
        }
    }

    public class Items : IEnumerable
    {
        List<AppointmentItem> items;
        internal Items(List<AppointmentItem> Items) { items = Items; }
        public int Count { get { return items.Count; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class ItemProperty
    {
        public string Name { get; internal set; }
        public object Value { get; set; }
    }

    public class UserProperty : ItemProperty { }

    public class ItemProperties
    {
        AppointmentItem item;
        internal ItemProperties(AppointmentItem Item) { item = Item; }

        /// <summary>A user property by name; null when the item has none of that name.</summary>
        public ItemProperty this[object Index]
        {
            // Only user properties are searched here, whereas Outlook's ItemProperties also holds
            // each item's built-in properties.
            get { return item.UserProperties.Find(Convert.ToString(Index), true); }
        }
    }

    public class UserProperties
    {
        internal List<UserProperty> List = new List<UserProperty>();

        /// <summary>
        /// The type, folder-field and format arguments are ignored in this stub.
        /// </summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            UserProperty property = new UserProperty { Name = Name };
            List.Add(property);
            return property;
        }

        public UserProperty Find(string Name, object Custom)
        {
            return List.FirstOrDefault(p => p.Name == Name);
        }
    }

    public class Recipients : IEnumerable
    {
        internal List<Recipient> List = new List<Recipient>();

        public int Count { get { return List.Count; } }

        public Recipient Add(string Name)
        {
            // The name is stored as the address just as given; Outlook keeps it as the recipient's
            // name and resolves the address itself.
            Recipient recipient = new Recipient { Address = Name };
            List.Add(recipient);
            return recipient;
        }

        /// <summary>Removes the recipient at the (1-based) index.</summary>
        public void Remove(int Index)
        {
            List.RemoveAt(Index - 1);
        }

        public IEnumerator GetEnumerator() { return List.GetEnumerator(); }
    }

    public class Recipient
    {
        public string Address { get; set; }
        public OlResponseStatus MeetingResponseStatus { get; set; }
    }

    public class AppointmentItem
    {
        public string EntryID { get; private set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public OlMeetingStatus MeetingStatus { get; set; }
        public Recipients Recipients { get; private set; }
        public UserProperties UserProperties { get; private set; }
        public ItemProperties ItemProperties { get; private set; }

        internal AppointmentItem(XmlElement e)
        {
            Recipients = new Recipients();
            UserProperties = new UserProperties();
            ItemProperties = new ItemProperties(this);
            Subject = Body = Location = "";
            if (e == null)
                return;
            EntryID = e.GetAttribute("entryId");
            Subject = e.GetAttribute("subject");
            Location = e.GetAttribute("location");
            Start = StubData.Date(e.GetAttribute("start"));
            End = StubData.Date(e.GetAttribute("end"));
            if (e.HasAttribute("meetingStatus"))
                MeetingStatus = (OlMeetingStatus)Enum.Parse(typeof(OlMeetingStatus), e.GetAttribute("meetingStatus"));
            foreach (XmlElement c in e.ChildNodes.OfType<XmlElement>())
            {
                if (c.Name == "body")
                    Body = c.InnerText;
                else if (c.Name == "property")
                    UserProperties.Add(c.GetAttribute("name"), OlUserPropertyType.olText, false, null).Value = c.GetAttribute("value");
                else if (c.Name == "recipient")
                    Recipients.Add(c.GetAttribute("address")).MeetingResponseStatus = c.HasAttribute("status") ? (OlResponseStatus)Enum.Parse(typeof(OlResponseStatus), c.GetAttribute("status")) : OlResponseStatus.olResponseNone;
            }
        }

        public void Save()
        {
            if (EntryID == null)
                EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            store(true);
        }

        public void Delete()
        {
            store(false);
        }

        void store(bool keep)
        {
            lock (StubData.Lock)
            {
                XmlDocument doc = StubData.Load(Application.File, "outlook");
                XmlElement existing = doc.DocumentElement.GetElementsByTagName("appointment").OfType<XmlElement>().FirstOrDefault(a => a.GetAttribute("entryId") == EntryID);
                if (existing != null)
                    doc.DocumentElement.RemoveChild(existing);
                else if (!keep)
                    throw new System.Exception("The item has been moved or deleted.");
                if (keep)
                {
                    XmlElement e = doc.CreateElement("appointment");
                    e.SetAttribute("entryId", EntryID);
                    e.SetAttribute("subject", Subject ?? "");
                    e.SetAttribute("location", Location ?? "");
                    e.SetAttribute("start", StubData.Text(Start));
                    e.SetAttribute("end", StubData.Text(End));
                    e.SetAttribute("meetingStatus", MeetingStatus.ToString());
                    XmlElement body = doc.CreateElement("body");
                    body.InnerText = Body ?? "";
                    e.AppendChild(body);
                    foreach (UserProperty p in UserProperties.List)
                    {
                        XmlElement c = doc.CreateElement("property");
                        c.SetAttribute("name", p.Name);
                        c.SetAttribute("value", Convert.ToString(p.Value));
                        e.AppendChild(c);
                    }
                    foreach (Recipient r in Recipients.List)
                    {
                        XmlElement c = doc.CreateElement("recipient");
                        c.SetAttribute("address", r.Address);
                        c.SetAttribute("status", r.MeetingResponseStatus.ToString());
                        e.AppendChild(c);
                    }
                    doc.DocumentElement.AppendChild(e);
                }
                StubData.Save(doc, Application.File);
            }
        }
    }
}
