// Shared by the stand-ins in stubs/: where each keeps its data file (STUB_DATA, or
// ~/.ralrania-stubs), loaded and saved whole under one lock.
using System;
using System.IO;
using System.Xml;

namespace Stubs
{
    internal static class StubData
    {
        /// <summary>
        /// One lock for the process: each stand-in assembly compiles this class, and the two Domino
        /// builds share one file.
        /// </summary>
        internal static readonly object Lock = string.Intern("Stubs.StubData.Lock");

        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("STUB_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ralrania-stubs");
                return folder;
            }
        }

        /// <summary>The store's document, with an empty root element when the file is missing.</summary>
        internal static XmlDocument Load(string File, string Root)
        {
            XmlDocument doc = new XmlDocument();
            string path = Path.Combine(Folder, File);
            if (System.IO.File.Exists(path))
                doc.Load(path);
            else
                doc.AppendChild(doc.CreateElement(Root));
            return doc;
        }

        internal static void Save(XmlDocument Document, string File)
        {
            Directory.CreateDirectory(Folder);
            Document.Save(Path.Combine(Folder, File));
        }

        internal static string Attr(XmlElement Element, string Name)
        {
            return Element.HasAttribute(Name) ? Element.GetAttribute(Name) : null;
        }

        internal static DateTime Date(string Value)
        {
            return DateTime.Parse(Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static string Text(DateTime Value)
        {
            return Value.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
