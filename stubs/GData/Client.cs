// Stand-in for Google.GData.Client (the members RalraNia calls), see README.md: Stand-ins.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Google.GData.Client
{
    public enum GDataBatchOperationType { insert, update, delete }

    public class GDataBatchStatus
    {
        public int Code { get; set; }
        public string Reason { get; set; }
    }

    public class GDataBatchEntryData
    {
        public string Id { get; set; }
        public GDataBatchOperationType Type { get; set; }
        public GDataBatchStatus Status { get; set; }

        public GDataBatchEntryData(string id, GDataBatchOperationType type)
        {
            Id = id;
            Type = type;
            Status = new GDataBatchStatus();
        }
    }

    public interface IExtensionElementFactory
    {
        void Save(XmlWriter Writer);
    }

    public class GDataRequestFactory
    {
        public List<string> CustomHeaders { get; private set; }

        public GDataRequestFactory()
        {
            CustomHeaders = new List<string>();
        }
    }

    /// <summary>A request the service refused: a wrong account or password, or a missing entry.</summary>
    public class GDataRequestException : Exception
    {
        public GDataRequestException(string Message) : base(Message) { }
    }

    public class InvalidCredentialsException : GDataRequestException
    {
        public InvalidCredentialsException(string Message) : base(Message) { }
    }

    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    public class AtomContent
    {
        public string Content { get; set; }
    }

    public class AtomEntry
    {
        public AtomTextConstruct Title { get; set; }
        public AtomContent Content { get; set; }
        public List<IExtensionElementFactory> ExtensionElements { get; private set; }
        public GDataBatchEntryData BatchData { get; set; }

        /// <summary>The entry's id on the service; null until stored.</summary>
        public string Id { get; set; }

        public AtomEntry()
        {
            Title = new AtomTextConstruct { Text = "" };
            Content = new AtomContent { Content = "" };
            ExtensionElements = new List<IExtensionElementFactory>();
        }
    }

    public class AtomFeed
    {
        public Uri Uri { get; private set; }
        public Google.GData.Calendar.CalendarService Service { get; private set; }
        public List<AtomEntry> Entries { get; private set; }
        public string NextChunk { get; set; }

        /// <summary>The address batches of this feed are sent to.</summary>
        public string Batch { get { return Uri.GetLeftPart(UriPartial.Path) + "/batch"; } }

        public AtomFeed(Uri uriBase, Google.GData.Calendar.CalendarService service)
        {
            Uri = uriBase;
            Service = service;
            Entries = new List<AtomEntry>();
        }

        /// <summary>A new, empty feed with the original's address and service.</summary>
        public AtomFeed(AtomFeed originalFeed) : this(originalFeed.Uri, originalFeed.Service)
        {
        }
    }
}
