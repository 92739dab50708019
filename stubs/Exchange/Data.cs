// Stand-in for Microsoft.Exchange.WebServices.Data (the EWS Managed API members RalraNia and
// BridgeDotNet call) and the Exchange server behind it, see README.md: Stand-ins. Mailboxes live
// in STUB_DATA/exchange.xml, keyed by service Url and account.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Stubs;

namespace Microsoft.Exchange.WebServices
{
    /// <summary>The outer namespace of the API; its types live in .Data.</summary>
    internal static class NamespaceDoc { }
}

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Only one version is listed; the EWS Managed API enum also names Exchange 2010 and later
    /// versions.
    /// </summary>
    public enum ExchangeVersion { Exchange2007_SP1 }
    /// <summary>
    /// Only Calendar is listed; the library enum also names Inbox, Contacts, Tasks and the other
    /// standard folders.
    /// </summary>
    public enum WellKnownFolderName { Calendar }
    public enum SendInvitationsMode { SendToNone }
    public enum ConflictResolutionMode { AlwaysOverwrite }
    public enum DeleteMode { HardDelete }
    public enum BasePropertySet { FirstClassProperties }
    public enum MapiPropertyType { String, Boolean }
    public enum MeetingResponseType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }
    public enum DayOfTheWeek { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Day, Weekday, WeekendDay }
    public enum DayOfTheWeekIndex { First, Second, Third, Fourth, Last }
    public enum Month { January = 1, February, March, April, May, June, July, August, September, October, November, December }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string Message) : base(Message) { }
    }

    public class WebCredentials
    {
        public string User { get; private set; }
        public string Password { get; private set; }
        public string Domain { get; private set; }

        public WebCredentials(string username, string password, string domain)
        {
            User = username;
            Password = password;
            Domain = domain;
        }
    }

    public abstract class PropertyDefinitionBase { }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        public string Name { get; private set; }
        internal PropertyDefinition(string Name) { this.Name = Name; }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body");
    }

    public static class AppointmentSchema
    {
        public static readonly PropertyDefinition RequiredAttendees = new PropertyDefinition("RequiredAttendees");
        public static readonly PropertyDefinition OptionalAttendees = new PropertyDefinition("OptionalAttendees");
    }

    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public Guid PropertySetId { get; private set; }
        public string Name { get; private set; }
        public MapiPropertyType MapiType { get; private set; }

        public ExtendedPropertyDefinition(Guid propertySetId, string name, MapiPropertyType mapiType)
        {
            PropertySetId = propertySetId;
            Name = name;
            MapiType = mapiType;
        }
    }

    public class PropertySet : List<PropertyDefinitionBase>
    {
        public BasePropertySet BasePropertySet { get; private set; }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            BasePropertySet = basePropertySet;
            AddRange(additionalProperties);
        }
    }

    public class CalendarView
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }
    }

    public class ItemId
    {
        public string UniqueId { get; private set; }
        public ItemId(string uniqueId) { UniqueId = uniqueId; }
        public override string ToString() { return UniqueId; }
    }

    public class FindItemsResults<T> : IEnumerable<T>
    {
        List<T> items;
        internal FindItemsResults(List<T> Items) { items = Items; }
        public int TotalCount { get { return items.Count; } }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class MessageBody
    {
        public string Text { get; set; }
        public MessageBody(string text) { Text = text; }
        public static implicit operator MessageBody(string text) { return new MessageBody(text); }
        public static implicit operator string(MessageBody body) { return body == null ? null : body.Text; }
        public override string ToString() { return Text; }
    }

    public class Attendee
    {
        public string Address { get; set; }
        public MeetingResponseType? ResponseType { get; set; }
        public Attendee(string smtpAddress) { Address = smtpAddress; }
    }

    public class AttendeeCollection : List<Attendee>
    {
        public Attendee Add(string smtpAddress)
        {
            Attendee attendee = new Attendee(smtpAddress);
            Add(attendee);
            return attendee;
        }
    }

    public class DayOfTheWeekCollection : List<DayOfTheWeek> { }

    public abstract class Recurrence
    {
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? NumberOfOccurrences { get; set; }

        public abstract class IntervalPattern : Recurrence
        {
            public int Interval { get; set; }
            protected IntervalPattern() { Interval = 1; }
        }

        public class DailyPattern : IntervalPattern
        {
            internal override bool Matches(DateTime day) { return periods(day) % Math.Max(1, Interval) == 0; }
            int periods(DateTime day) { return (int)(day - StartDate.Date).TotalDays; }
        }

        public class WeeklyPattern : IntervalPattern
        {
            public DayOfTheWeekCollection DaysOfTheWeek { get; private set; }
            public WeeklyPattern() { DaysOfTheWeek = new DayOfTheWeekCollection(); }
            internal override bool Matches(DateTime day)
            {
                int weeks = (int)((day - StartDate.Date.AddDays(-(int)StartDate.DayOfWeek)).TotalDays) / 7;
                return weeks % Math.Max(1, Interval) == 0 && DaysOfTheWeek.Any(d => IsDay(d, day));
            }
        }

        public class MonthlyPattern : IntervalPattern
        {
            public int DayOfMonth { get; set; }
            internal override bool Matches(DateTime day) { return MonthStep(day, Interval) && day.Day == DayOfMonth; }
        }

        public class RelativeMonthlyPattern : IntervalPattern
        {
            public DayOfTheWeek DayOfTheWeek { get; set; }
            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }
            internal override bool Matches(DateTime day) { return MonthStep(day, Interval) && IsNth(day, DayOfTheWeek, DayOfTheWeekIndex); }
        }

        public class YearlyPattern : Recurrence
        {
            public int DayOfMonth { get; set; }
            public Month Month { get; set; }
            internal override bool Matches(DateTime day) { return day.Month == (int)Month && day.Day == DayOfMonth; }
        }

        public class RelativeYearlyPattern : Recurrence
        {
            public DayOfTheWeek DayOfTheWeek { get; set; }
            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }
            public Month Month { get; set; }
            internal override bool Matches(DateTime day) { return day.Month == (int)Month && IsNth(day, DayOfTheWeek, DayOfTheWeekIndex); }
        }

        internal abstract bool Matches(DateTime day);

        /// <summary>The days of the series from its start, up to its end date or count.</summary>
        internal IEnumerable<DateTime> Days(DateTime until)
        {
            int count = 0;
            for (DateTime day = StartDate.Date; day <= until; day = day.AddDays(1))
            {
                if ((EndDate.HasValue && day > EndDate.Value.Date) || (NumberOfOccurrences.HasValue && count >= NumberOfOccurrences.Value))
                    yield break;
                if (Matches(day))
                {
                    count++;
                    yield return day;
                }
            }
        }

        internal static bool IsDay(DayOfTheWeek d, DateTime day)
        {
            if (d == DayOfTheWeek.Day) return true;
            bool weekend = day.DayOfWeek == System.DayOfWeek.Saturday || day.DayOfWeek == System.DayOfWeek.Sunday;
            if (d == DayOfTheWeek.Weekday) return !weekend;
            if (d == DayOfTheWeek.WeekendDay) return weekend;
            return (int)d == (int)day.DayOfWeek;
        }

        internal bool MonthStep(DateTime day, int interval)
        {
            int months = (day.Year - StartDate.Year) * 12 + day.Month - StartDate.Month;
            return months % Math.Max(1, interval) == 0;
        }

        internal static bool IsNth(DateTime day, DayOfTheWeek d, DayOfTheWeekIndex index)
        {
            if (!IsDay(d, day)) return false;
            List<int> days = Enumerable.Range(1, DateTime.DaysInMonth(day.Year, day.Month)).Where(n => IsDay(d, new DateTime(day.Year, day.Month, n))).ToList();
            return index == DayOfTheWeekIndex.Last ? days.Last() == day.Day : days.IndexOf(day.Day) == (int)index;
        }
    }

    public class ExchangeService
    {
        public ExchangeVersion RequestedServerVersion { get; private set; }
        public WebCredentials Credentials { get; set; }
        public Uri Url { get; set; }

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            RequestedServerVersion = requestedServerVersion;
        }

        /// <summary>Single appointments and each occurrence of a series within the view, by start.</summary>
        public FindItemsResults<Appointment> FindAppointments(WellKnownFolderName parentFolderName, CalendarView calendarView)
        {
            List<Appointment> found = new List<Appointment>();
            lock (StubData.Lock)
            {
                foreach (XmlElement e in Mailbox(StubData.Load(Appointment.File, "exchange")).GetElementsByTagName("appointment"))
                {
                    Appointment a = Appointment.Load(this, e);
                    if (a.Recurrence == null)
                    {
                        if (a.Start < calendarView.EndDate && a.End > calendarView.StartDate)
                            found.Add(a);
                        continue;
                    }
                    TimeSpan length = a.End - a.Start;
                    foreach (DateTime day in a.Recurrence.Days(calendarView.EndDate))
                    {
                        DateTime start = day + a.Start.TimeOfDay;
                        if (start < calendarView.EndDate && start + length > calendarView.StartDate)
                            found.Add(Appointment.Occurrence(a, start, length));
                    }
                }
            }
            return new FindItemsResults<Appointment>(found.OrderBy(a => a.Start).ToList());
        }

        /// <summary>The account's mailbox at Url; a wrong account or password is refused with 401.</summary>
        internal XmlElement Mailbox(XmlDocument doc)
        {
            // An unset Url fails here with a NullReferenceException, whereas the EWS Managed API
            // checks it before sending and throws a ServiceLocalException saying the Url must be
            // set.
            foreach (XmlElement m in doc.DocumentElement.GetElementsByTagName("mailbox"))
                if (string.Equals(m.GetAttribute("url").TrimEnd('/'), Url.ToString().TrimEnd('/'), StringComparison.OrdinalIgnoreCase)
                    && string.Equals(m.GetAttribute("user"), Credentials.User, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(m.GetAttribute("domain"), Credentials.Domain ?? "", StringComparison.OrdinalIgnoreCase)
                    && m.GetAttribute("password") == Credentials.Password)
                    return m;
            throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
        }
    }
}
