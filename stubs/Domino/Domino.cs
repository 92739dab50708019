// Stand-in for the Lotus Notes client's COM objects (the members RalraNia calls), built once as
// Domino11 (Notes 6) and once as Domino12 (Notes 8), see README.md: Stand-ins. Databases live in
// STUB_DATA/domino.xml, keyed by server and file name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Stubs;

#if DOMINO12
namespace Domino12
#else
namespace Domino11
#endif
{
    public interface NotesSession
    {
        void Initialize(string Password);
        NotesDatabase GetDatabase(string Server, string File, bool CreateOnFail);
        string GetEnvironmentString(string Name, bool System);
    }

    public class NotesSessionClass : NotesSession
    {
        internal const string File = "domino.xml";

        /// <summary>Opens the user's ID; the data file's idPassword, where it names one, must match.</summary>
        public void Initialize(string Password)
        {
            lock (StubData.Lock)
            {
                XmlElement root = StubData.Load(File, "domino").DocumentElement;
                if (root.HasAttribute("idPassword") && root.GetAttribute("idPassword") != (Password ?? ""))
                    throw new Exception("The Notes ID password is wrong.");
            }
        }

        public NotesDatabase GetDatabase(string Server, string File, bool CreateOnFail)
        {
            lock (StubData.Lock)
            {
                XmlElement db = NotesDatabase.Find(StubData.Load(NotesSessionClass.File, "domino"), Server, File);
                return db == null ? null : new NotesDatabase(Server, File);
            }
        }

        public string GetEnvironmentString(string Name, bool System)
        {
            lock (StubData.Lock)
            {
                foreach (XmlElement e in StubData.Load(File, "domino").DocumentElement.GetElementsByTagName("environment"))
                    if (string.Equals(e.GetAttribute("name"), Name, StringComparison.OrdinalIgnoreCase))
                        return e.GetAttribute("value");
            }
            return "";
        }
    }

    public class NotesDatabase
    {
        public string Server { get; private set; }
        public string FilePath { get; private set; }

        internal NotesDatabase(string Server, string FilePath)
        {
            this.Server = Server;
            this.FilePath = FilePath;
        }

        internal static XmlElement Find(XmlDocument doc, string Server, string File)
        {
            foreach (XmlElement db in doc.DocumentElement.GetElementsByTagName("database"))
                if (string.Equals(db.GetAttribute("server"), Server ?? "", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(db.GetAttribute("file").Replace('/', '\\'), (File ?? "").Replace('/', '\\'), StringComparison.OrdinalIgnoreCase))
                    return db;
            return null;
        }

        /// <summary>Runs an action on this database's element of the data file, saving it when asked.</summary>
        internal T Use<T>(Func<XmlElement, T> Action, bool Save)
        {
            lock (StubData.Lock)
            {
                XmlDocument doc = StubData.Load(NotesSessionClass.File, "domino");
                XmlElement db = Find(doc, Server, FilePath);
                if (db == null)
                    throw new Exception("Database " + FilePath + " has been removed.");
                T result = Action(db);
                if (Save)
                    StubData.Save(doc, NotesSessionClass.File);
                return result;
            }
        }

        /// <summary>($Inbox) and ($Users) are built in; other views exist once CreateView made them.</summary>
        public NotesView GetView(string Name)
        {
            if (Name == "($Inbox)" || Name == "($Users)")
                return new NotesView(this, Name);
            bool exists = Use(db => db.GetElementsByTagName("view").OfType<XmlElement>().Any(v => v.GetAttribute("name") == Name), false);
            return exists ? new NotesView(this, Name) : null;
        }

        public NotesView CreateView(string ViewName, string SelectionFormula, object TemplateView, bool ProhibitDesignRefresh)
        {
            Use(db =>
            {
                XmlElement view = db.OwnerDocument.CreateElement("view");
                view.SetAttribute("name", ViewName);
                view.SetAttribute("formula", SelectionFormula);
                return db.AppendChild(view);
            }, true);
            return new NotesView(this, ViewName);
        }

        public NotesDocument CreateDocument()
        {
            return new NotesDocument(this, null);
        }
    }

    public class NotesView
    {
        NotesDatabase database;

        public string Name { get; private set; }

        internal NotesView(NotesDatabase Database, string Name)
        {
            database = Database;
            this.Name = Name;
        }

        /// <summary>The documents of the view: the inbox's, the person documents, or the calendar's.</summary>
        List<NotesDocument> documents()
        {
            return database.Use(db => db.GetElementsByTagName("document").OfType<XmlElement>().Where(d =>
            {
                if (Name == "($Inbox)")
                    return d.GetAttribute("folder") == "($Inbox)";
                if (Name == "($Users)")
                    return NotesDocument.Values(d, "Form").Contains("Person");
                return d.GetAttribute("folder") == "" && NotesDocument.Values(d, "CalendarDateTime").Count > 0;
            }).Select(d => new NotesDocument(database, d)).ToList(), false);
        }

        public NotesViewNavigator CreateViewNav(int CacheSize)
        {
            return new NotesViewNavigator(documents());
        }

        /// <summary>A person found by any of its names or its internet address.</summary>
        public NotesViewEntry GetEntryByKey(object Key, bool Exact)
        {
            string key = Convert.ToString(Key);
            foreach (NotesDocument doc in documents())
                foreach (string name in new[] { "FullName", "ShortName", "ListName", "InternetAddress" }.SelectMany(n => doc.Item(n)))
                    if (Exact ? string.Equals(name, key, StringComparison.OrdinalIgnoreCase) : name.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                        return new NotesViewEntry(doc);
            return null;
        }
    }

    public class NotesViewNavigator
    {
        List<NotesDocument> documents;

        internal NotesViewNavigator(List<NotesDocument> Documents)
        {
            documents = Documents;
        }

        public NotesViewEntry GetFirstDocument()
        {
            return documents.Count == 0 ? null : new NotesViewEntry(documents[0]);
        }

        public NotesViewEntry GetNextDocument(NotesViewEntry Entry)
        {
            int next = documents.IndexOf(Entry.Document) + 1;
            return next < documents.Count ? new NotesViewEntry(documents[next]) : null;
        }
    }

    public class NotesViewEntry
    {
        public bool IsDocument { get { return true; } }
        public NotesDocument Document { get; private set; }

        internal NotesViewEntry(NotesDocument Document)
        {
            this.Document = Document;
        }
    }

    public class NotesDocument
    {
        NotesDatabase database;
        List<NotesItem> items = new List<NotesItem>();
        string folder = "";

        public string UniversalID { get; private set; }

        internal NotesDocument(NotesDatabase Database, XmlElement Element)
        {
            database = Database;
            UniversalID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            if (Element == null)
                return;
            UniversalID = Element.GetAttribute("unid");
            folder = Element.GetAttribute("folder");
            foreach (XmlElement item in Element.GetElementsByTagName("item"))
                items.Add(new NotesItem(item.GetAttribute("name"), item.ChildNodes.OfType<XmlElement>()
                    .Select(v => v.Name == "datetime" ? (object)StubData.Date(v.InnerText) : v.InnerText).ToArray()));
        }

        internal static List<string> Values(XmlElement Document, string Name)
        {
            return Document.GetElementsByTagName("item").OfType<XmlElement>().Where(i => i.GetAttribute("name") == Name)
                .SelectMany(i => i.ChildNodes.OfType<XmlElement>().Select(v => v.InnerText)).ToList();
        }

        internal IEnumerable<string> Item(string Name)
        {
            NotesItem item = GetFirstItem(Name);
            return item == null ? new string[0] : item.Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture));
        }

        public object Items { get { return items.ToArray(); } }

        public NotesItem GetFirstItem(string Name)
        {
            return items.FirstOrDefault(i => string.Equals(i.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        public object GetItemValue(string Name)
        {
            NotesItem item = GetFirstItem(Name);
            return item == null ? new object[] { "" } : item.Values;
        }

        public NotesItem ReplaceItemValue(string Name, object Value)
        {
            items.RemoveAll(i => string.Equals(i.Name, Name, StringComparison.OrdinalIgnoreCase));
            NotesItem item = new NotesItem(Name, Value is Array ? ((Array)Value).Cast<object>().ToArray() : new[] { Value });
            items.Add(item);
            return item;
        }

        public bool Save(bool Force, bool MakeResponse, bool MarkRead)
        {
            return database.Use(db =>
            {
                remove(db);
                XmlElement doc = db.OwnerDocument.CreateElement("document");
                doc.SetAttribute("unid", UniversalID);
                if (folder != "")
                    doc.SetAttribute("folder", folder);
                foreach (NotesItem item in items)
                {
                    XmlElement e = db.OwnerDocument.CreateElement("item");
                    e.SetAttribute("name", item.Name);
                    foreach (object value in item.Values)
                    {
                        XmlElement v = db.OwnerDocument.CreateElement(value is DateTime ? "datetime" : "text");
                        v.InnerText = value is DateTime ? StubData.Text((DateTime)value) : Convert.ToString(value, CultureInfo.InvariantCulture);
                        e.AppendChild(v);
                    }
                    doc.AppendChild(e);
                }
                db.AppendChild(doc);
                return true;
            }, true);
        }

        public bool Remove(bool Force)
        {
            return database.Use(db => remove(db), true);
        }

        bool remove(XmlElement db)
        {
            XmlElement existing = db.GetElementsByTagName("document").OfType<XmlElement>().FirstOrDefault(d => d.GetAttribute("unid") == UniversalID);
            if (existing != null)
                db.RemoveChild(existing);
            return existing != null;
        }

        public override string ToString()
        {
            return UniversalID;
        }
    }

    public class NotesItem
    {
        object[] values;

        public string Name { get; private set; }

        internal NotesItem(string Name, object[] Values)
        {
            this.Name = Name;
            values = Values;
        }

        public object[] Values { get { return values; } }

        public string Text
        {
            get { return string.Join("; ", values.Select(v => v is DateTime ? ((DateTime)v).ToString("g", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray()); }
        }

        public object GetValueDateTimeArray()
        {
            return values.OfType<DateTime>().Select(d => new NotesDateTime(d)).ToArray();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class NotesDateTime
    {
        public object LSLocalTime { get; private set; }

        internal NotesDateTime(DateTime Value)
        {
            LSLocalTime = Value;
        }
    }
}
