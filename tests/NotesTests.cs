using System;
using System.Linq;
using Mitano.Model;
using Xunit;

namespace Mitano.Tests
{
    public class NotesTests : TestData
    {
        const string Google2 = "<google><account email='bob@mail.example' password='b1'/></google>";

        static string doc(string Unid, string Folder, params string[] Items)
        {
            return "<document unid='" + Unid + "'" + (Folder == null ? "" : " folder='" + Folder + "'") + ">" + string.Join("", Items) + "</document>";
        }

        static string text(string Name, params string[] Values)
        {
            return "<item name='" + Name + "'>" + string.Join("", Values.Select(v => "<text>" + v + "</text>")) + "</item>";
        }

        static string dates(string Name, params string[] Values)
        {
            return "<item name='" + Name + "'>" + string.Join("", Values.Select(v => "<datetime>" + v + "</datetime>")) + "</item>";
        }

        static string meeting(string Unid, string Folder, string Subject, double Hours, params string[] More)
        {
            return doc(Unid, Folder, new[] { text("Subject", Subject), text("$AlarmOffset", "-10"), dates("CalendarDateTime", At(Hours)), dates("StartDateTime", At(Hours)), dates("EndDateTime", At(Hours + 1)) }.Concat(More).ToArray());
        }

        static string repeating(string Unid, string Subject, double Hours, double Hours2)
        {
            return doc(Unid, null, text("Subject", Subject), text("$AlarmOffset", "-10"), dates("CalendarDateTime", At(Hours), At(Hours2)), dates("StartDateTime", At(Hours), At(Hours2)), dates("EndDateTime", At(Hours + 1), At(Hours2 + 1)));
        }

        void seed(params string[] MailDocuments)
        {
            Seed("domino.xml", "<domino idPassword='id1'>" +
                "<database server='Mail01/Acme' file='Names.nsf'>" +
                doc("P1", null, text("Form", "Person"), text("FullName", "CN=John Doe/O=Acme", "John Doe"), text("InternetAddress", "john.doe@acme.example")) +
                "</database><database server='Mail01/Acme' file='mail\\alice.nsf'>" + string.Join("", MailDocuments) + "</database></domino>");
        }

        [Fact]
        public void Notes8ToGoogleAddsTheCalendarAndNothingOnTheSecondRun()
        {
            seed(meeting("A1", null, "Budget", 2, text("Room", "Room 4"), text("Chair", "CN=John Doe/O=Acme@Acme")),
                repeating("A2", "Lunch", 5, 29));
            Seed("google.xml", Google2);
            CalendarNotes8 notes = new CalendarNotes8 { Server = "Mail01/Acme", Account = "mail\\alice.nsf", Password = "id1" };
            Sync sync = NewSync(notes, Google("bob@mail.example", "b1"), SyncDirection.LeftToRight);

            Assert.Equal("(Succeeded) 2 items added, 2 items updated", Run(sync));
            string google = Stored("google.xml");
            Assert.Contains("title=\"Budget\"", google);
            Assert.Contains("valueString=\"Room 4\"", google);
            Assert.Contains("john.doe@acme.example", google);
            Assert.Contains(CalendarItem.SyncIdName, Stored("domino.xml"));
            // The documents' alarm offset counts before they carry the sync items.
            Assert.Contains("<reminder minutes=\"10\"", google);
            Assert.Equal("(Succeeded) No changes required", Run(sync));

            // A test of other settings leaves the database the calendar syncs with.
            notes.AlwaysReconnect = false;
            Assert.True(notes.TestConnectivity("Mail01/Acme", "Names.nsf", "id1"));
            Assert.True(notes.GetEntries(new ItemOptions(true), 1, 2));
            Assert.Equal(new[] { "Budget", "Lunch" }, notes.Entries.Select(e => e.Title).OrderBy(t => t).ToArray());
        }

        [Fact]
        public void Notes8RepeatsAsRDateReachGoogleWithTheirDatesAndReadBack()
        {
            double[] hours = { 2, 26, 50 };
            seed(doc("A3", null, text("Subject", "Course"), text("$AlarmOffset", "-10"), dates("CalendarDateTime", hours.Select(At).ToArray()),
                dates("StartDateTime", hours.Select(At).ToArray()), dates("EndDateTime", hours.Select(h => At(h + 1)).ToArray())));
            Seed("google.xml", Google2);
            CalendarNotes8 notes = new CalendarNotes8 { Server = "Mail01/Acme", Account = "mail\\alice.nsf", Password = "id1", CalendarRepeats = CalendarRepeats.UseRDate };
            Sync sync = NewSync(notes, Google("bob@mail.example", "b1"), SyncDirection.LeftToRight);
            Func<double, string> utc = h => DateTime.Parse(At(h)).ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
            string rdate = "RDATE;VALUE=PERIOD:" + string.Join(",", hours.Select(h => utc(h) + "/" + utc(h + 1)));

            Assert.Equal("(Succeeded) 1 items added, 1 items updated", Run(sync));
            Assert.Contains(rdate, Stored("google.xml"));
            Assert.DoesNotContain("RRULE", Stored("google.xml"));
            Assert.StartsWith("(Succeeded)", Run(sync));
            Assert.Equal("(Succeeded) No changes required", Run(sync));
            Assert.Equal(rdate, sync.Cal2.Entries[0].RecurInfo.Value.Split('\n').Last());
        }

        [Fact]
        public void GoogleToNotes6MakesNewDocuments()
        {
            seed();
            Seed("google.xml", "<google><account email='bob@mail.example' password='b1'><feed url='http://www.google.com/calendar/feeds/default/private/full'>" +
                "<entry id='g1' uid='g1' title='Dentist'><when startTime='" + At(3) + "' endTime='" + At(4) + "'/><who email='bob@mail.example'/></entry></feed></account></google>");
            CalendarNotes6 notes = new CalendarNotes6 { Server = "Mail01/Acme", Account = "mail\\alice.nsf", Password = "id1" };
            Sync sync = NewSync(Google("bob@mail.example", "b1"), notes, SyncDirection.LeftToRight);

            Assert.Equal("(Succeeded) 1 items added, 1 items updated", Run(sync));
            Assert.Contains("<text>Dentist</text>", Stored("domino.xml"));
        }

        [Fact]
        public void InboxAddsOnlyInvitationNoticesNotInTheCalendar()
        {
            seed(meeting("A1", null, "Budget", 2),
                meeting("I1", "($Inbox)", "Invitation", 3, text("AppointmentType", "3"), text("NoticeType", "I")),
                meeting("I2", "($Inbox)", "Cancelled", 4, text("AppointmentType", "3"), text("NoticeType", "C")),
                meeting("I3", "($Inbox)", "Reminder", 5, text("AppointmentType", "4"), text("NoticeType", "I")));
            CalendarNotes8 notes = new CalendarNotes8 { Server = "Mail01/Acme", Account = "mail\\alice.nsf", Password = "id1", ProcessInbox = true };

            Assert.True(notes.GetEntries(new ItemOptions(true), 1, 2));
            Assert.Equal(new[] { "Budget", "Invitation" }, notes.Entries.Select(e => e.Title).OrderBy(t => t).ToArray());
        }

        [Fact]
        public void AttendeesBecomeInternetAddressesThroughTheAddressBook()
        {
            seed(meeting("A1", null, "Budget", 2, text("Chair", "CN=John Doe/O=Acme@Acme"), text("RequiredAttendees", "mary@mail.example", "CN=Nobody/O=Acme"), text("OptionalAttendees", "John Doe/Acme@Acme", "Jane Roe/Acme")));
            CalendarNotes8 notes = new CalendarNotes8 { Server = "Mail01/Acme", Account = "mail\\alice.nsf", Password = "id1" };

            notes.GetEntries(new ItemOptions(true), 1, 2);
            Invitee[] invitees = notes.Entries[0].Invitees.ToArray();
            // A name with cn= or with both '@' and '/' is looked up; an unknown one is dropped and
            // any other name is kept as it is.
            Assert.Equal(new[] { "Jane Roe/Acme", "john.doe@acme.example", "john.doe@acme.example", "mary@mail.example" }, invitees.Select(i => i.Email).ToArray());
            Assert.Equal("john.doe@acme.example", invitees.Single(i => i.IsOrganiser).Email);
            Assert.True(invitees.Single(i => i.IsOptional && i.Email.StartsWith("john")).IsOptional);
        }

        [Fact]
        public void AWrongNotesIdPasswordFailsTheTest()
        {
            seed();
            Assert.True(new CalendarNotes6().TestConnectivity("Mail01/Acme", "mail\\alice.nsf", "id1"));
            CalendarNotes8 notes = new CalendarNotes8();
            Assert.False(notes.TestConnectivity("Mail01/Acme", "mail\\alice.nsf", "wrong"));
            Assert.NotNull(notes.TestException);
        }
    }
}
