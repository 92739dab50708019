// Stand-in for Google.GData.Extensions (the members RalraNia calls), see README.md: Stand-ins.
using System;
using System.Collections.Generic;
using System.Xml;
using Google.GData.Client;

namespace Google.GData.Extensions
{
    public class ExtensionCollection<T> : List<T>
    {
    }

    public class Reminder
    {
        /// <summary>The numbers equal RalraNia's AlertMethod, which is cast to and from this.</summary>
        public enum ReminderMethod { alert = 0, email = 2, none = 3, sms = 4, unspecified = 5 }

        public int Minutes { get; set; }
        public int Hours { get; set; }
        public int Days { get; set; }
        public ReminderMethod Method { get; set; }
    }

    public class When
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public ExtensionCollection<Reminder> Reminders { get; private set; }

        public When()
        {
            Reminders = new ExtensionCollection<Reminder>();
        }
    }

    public class Where
    {
        public string ValueString { get; set; }
    }

    public class Who
    {
        public class AttendeeType { public string Value { get; set; } }

        public class AttendeeStatus { public string Value { get; set; } }

        public string Email { get; set; }
        public string Rel { get; set; }
        public AttendeeType Attendee_Type { get; set; }
        public AttendeeStatus Attendee_Status { get; set; }
    }

    public class Recurrence
    {
        public string Value { get; set; }
    }

    public class ExtendedProperty : IExtensionElementFactory
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public void Save(XmlWriter Writer)
        {
            // The element is written with no namespace here, where the GData library writes it in
            // the gd namespace.
            Writer.WriteStartElement("extendedProperty");
            Writer.WriteAttributeString("name", Name);
            Writer.WriteAttributeString("value", Value);
            Writer.WriteEndElement();
        }
    }
}
