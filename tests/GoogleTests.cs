using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Mitano.Common;
using Mitano.Model;
using Xunit;

namespace Mitano.Tests
{
    public class GoogleTests : TestData
    {
        const string Feed = "http://www.google.com/calendar/feeds/default/private/full";

        const string Owner = "<who email='alice@mail.example' rel='http://schemas.google.com/g/2005#event.organizer'/>";

        void seed()
        {
            Seed("google.xml", "<google>" +
                "<account email='alice@mail.example' password='a1'><feed url='" + Feed + "'>" +
                "<entry id='e1' uid='u1' title='Planning'><content>Agenda</content><where valueString='Room 1'/>" +
                "<when startTime='" + At(2) + "' endTime='" + At(3) + "'><reminder minutes='10' method='alert'/></when>" +
                "<who email='carol@mail.example' rel='http://schemas.google.com/g/2005#event.attendee'/>" + Owner + "</entry>" +
                "<entry id='e2' uid='u2' title='Review'><when startTime='" + At(26) + "' endTime='" + At(27) + "'/>" + Owner + "</entry>" +
                "<entry id='e3' uid='u3' title='Long ago'><when startTime='" + At(-24 * 60) + "' endTime='" + At(-24 * 60 + 1) + "'/></entry>" +
                "</feed></account>" +
                "<account email='bob@mail.example' password='b1'/></google>");
        }

        [Fact]
        public void GoogleToGoogleSyncAddsThenFindsNoChanges()
        {
            seed();
            CalendarGoogle bob = Google("bob@mail.example", "b1");
            bob.UpdateInBatch = false;
            Sync sync = NewSync(Google("alice@mail.example", "a1"), bob, SyncDirection.LeftToRight);

            Assert.Equal("(Succeeded) 2 items added, 2 items updated", Run(sync));
            string stored = Stored("google.xml");
            Assert.Contains("Planning", stored.Substring(stored.IndexOf("bob@")));
            Assert.Equal("(Succeeded) No changes required", Run(sync));
        }

        [Fact]
        public void ABatchEntryTheServiceRefusesCountsAsAnError()
        {
            seed();
            CalendarGoogle alice = Google("alice@mail.example", "a1");
            alice.GetEntries(new ItemOptions(true), 1, 2);
            alice.Entries[0].Title = "Renamed";
            seed();
            Seed("google.xml", Stored("google.xml").Replace("id='e1'", "id='gone'").Replace("id='e2'", "id='gone2'"));
            UpdateStats stats = new UpdateStats();

            alice.Save(stats);
            Assert.Equal(1, stats.Errors);
            Assert.StartsWith("Reason: Execution of request failed: (404) Not Found, Item: ", stats.Messages[0]);
            // The one message is kept in the saved stats.
            StringWriter saved = new StringWriter();
            new System.Xml.Serialization.XmlSerializer(typeof(UpdateStats)).Serialize(saved, stats);
            Assert.Contains("Reason: Execution of request failed", saved.ToString());
        }

        static List<EventTime> times(params double[] Hours)
        {
            List<EventTime> result = new List<EventTime>();
            foreach (double hours in Hours)
            {
                EventTime time = new EventTime(DateTime.Parse(At(hours)), DateTime.Parse(At(hours + 1)));
                time.Alerts.Add(new Alert(10, 0, 0, AlertMethod.Alert));
                result.Add(time);
            }
            return result;
        }

        [Fact]
        public void SavedEntriesKeepTheirTimesOutsideThePeriodOneReminderEachAndTheRuleGiven()
        {
            Seed("google.xml", "<google><account email='alice@mail.example' password='a1'><feed url='" + Feed + "'>" +
                "<entry id='e1' uid='u1' title='Course'><when startTime='" + At(2) + "' endTime='" + At(3) + "'/><when startTime='" + At(24 * 100) + "' endTime='" + At(24 * 100 + 1) + "'/>" + Owner + "</entry>" +
                "</feed></account><account email='bob@mail.example' password='b1'/></google>");
            CalendarGoogle alice = Google("alice@mail.example", "a1");
            alice.GetEntries(new ItemOptions(true), 1, 2);
            alice.Entries[0].Title = "Course B";
            alice.Save(new UpdateStats());
            Assert.Contains("startTime=\"" + At(24 * 100) + "\"", Stored("google.xml"));

            // A batch with no entries read first goes to the calendar's own feed.
            CalendarGoogle bob = Google("bob@mail.example", "b1");
            bob.Connect();
            CalendarItemGoogle gym = new CalendarItemGoogle { Title = "Gym" };
            gym.SetEventTimes(times(4));
            bob.AddItem(gym);
            bob.Save(new UpdateStats());
            Assert.Contains("title=\"Gym\"", Stored("google.xml"));

            gym.SetEventTimes(times(6));
            gym.Save();
            Assert.Single(gym.Entry.Reminders);

            gym.SetEventTimes(times(8, 32));
            gym.RecurInfo = new RecurInfo(DateTime.Parse(At(8)), DateTime.Parse(At(9))) { Frequency = RecurFrequency.Daily };
            gym.Save();
            Assert.NotNull(gym.Entry.Recurrence);
            gym.RecurInfo = null;
            gym.Title = "Gym, once a day no more";
            gym.Save();
            Assert.Null(gym.Entry.Recurrence);
        }

        [Fact]
        public void AWrongPasswordFailsTheTest()
        {
            seed();
            CalendarGoogle google = new CalendarGoogle();
            Assert.True(google.TestConnectivity(google.Server, "alice@mail.example", "a1"));
            Assert.False(google.TestConnectivity(google.Server, "alice@mail.example", "wrong"));
            Assert.Equal("Invalid credentials", google.TestException.Message);
        }

        [Fact]
        public void AFailedSyncSaysSoUntilThePasswordAndProfileArePutRight()
        {
            seed();
            Sync sync = NewSync(new CalendarOutlook { Server = "local", Account = "alice" }, Google("alice@mail.example", "wrong"), SyncDirection.LeftToRight);

            Assert.StartsWith("(Failed) Outlook has no default profile., Invalid credentials", Run(sync));
            Assert.Equal(sync.LastSyncMsg, sync.History[0].Message);

            Seed("outlook.xml", "<outlook><appointment entryId='O1' subject='Board' start='" + At(2) + "' end='" + At(3) + "'/></outlook>");
            sync.Cal2.Password = "a1";
            Assert.StartsWith("(Succeeded) 1 items added", Run(sync));
            Assert.Contains("title=\"Board\"", Stored("google.xml"));
        }

        [Fact]
        public void ARecurrenceTextGivesTheStartTimeOfItsZone()
        {
            foreach (DateTime start in new[] { new DateTime(2026, 1, 15, 9, 0, 0), new DateTime(2026, 7, 15, 9, 0, 0) })
                Assert.Equal(start, new RecurInfoRFC2445(new RecurInfo(start, start.AddHours(1)) { Frequency = RecurFrequency.Daily }.Value).StartTime);

            // New York: -0500, and -0400 from the second Sunday of March to the first of November.
            string newYork = "BEGIN:VTIMEZONE\r\nTZID:America/New_York\r\nBEGIN:STANDARD\r\nTZOFFSETFROM:-0400\r\nTZOFFSETTO:-0500\r\nRRULE:FREQ=YEARLY;BYMONTH=11;BYDAY=1SU\r\nEND:STANDARD\r\n" +
                "BEGIN:DAYLIGHT\r\nTZOFFSETFROM:-0500\r\nTZOFFSETTO:-0400\r\nRRULE:FREQ=YEARLY;BYMONTH=3;BYDAY=2SU\r\nEND:DAYLIGHT\r\nEND:VTIMEZONE\r\n";
            Func<string, DateTime> start9 = date => new RecurInfoRFC2445("DTSTART;TZID=America/New_York:" + date + "T090000\r\nRRULE:FREQ=DAILY\r\n" + newYork).StartTime;
            Assert.Equal(new DateTime(2026, 1, 15, 14, 0, 0, DateTimeKind.Utc).ToLocalTime(), start9("20260115"));
            Assert.Equal(new DateTime(2026, 7, 15, 13, 0, 0, DateTimeKind.Utc).ToLocalTime(), start9("20260715"));

            // An all-day start (a date alone) and the end of the series (UNTIL) are read.
            RecurInfoRFC2445 allDay = new RecurInfoRFC2445("DTSTART;VALUE=DATE:20261215\r\nDTEND;VALUE=DATE:20261216\r\nRRULE:FREQ=WEEKLY;UNTIL=20270112T000000Z;BYDAY=TU\r\n");
            Assert.Equal(new DateTime(2026, 12, 15), allDay.StartTime);
            Assert.Equal(new DateTime(2027, 1, 12, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), allDay.EndDate);

            // The first Tuesday, on the 3rd and then on the 7th of the next month, repeats monthly.
            RecurInfoGuess guess = new RecurInfoGuess(new List<EventTime> { new EventTime(new DateTime(2026, 3, 3, 9, 0, 0), new DateTime(2026, 3, 3, 10, 0, 0)), new EventTime(new DateTime(2026, 4, 7, 9, 0, 0), new DateTime(2026, 4, 7, 10, 0, 0)) });
            Assert.Equal(RecurFrequency.Monthly, guess.Frequency);
            Assert.Contains("BYDAY=1TU;", guess.Value);
        }

        [Fact]
        public void TheZoneTextHasTheSignOfItsOffsetAndADaylightPartOnlyWhereThereIsOne()
        {
            FieldInfo cache = typeof(TimeZoneInformation).GetField("iCal", BindingFlags.Static | BindingFlags.NonPublic);
            string zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                Environment.SetEnvironmentVariable("TZ", "America/New_York");
                cache.SetValue(null, null);
                Assert.Contains("TZOFFSETFROM:-0400\r\nTZOFFSETTO:-0500\r\n", TimeZoneInformation.GetICalFormat("Mitano"));

                Environment.SetEnvironmentVariable("TZ", "UTC");
                cache.SetValue(null, null);
                string utc = TimeZoneInformation.GetICalFormat("Mitano");
                Assert.Contains("TZOFFSETTO:+0000\r\n", utc);
                Assert.DoesNotContain("DAYLIGHT", utc);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                cache.SetValue(null, null);
            }
        }

        [Fact]
        public void TestExecuteInsertsItsEvent()
        {
            Seed("google.xml", "<google><account email='test.account@mail.example' password='&lt;password&gt;'/></google>");
            new Test().Execute();
            string stored = Stored("google.xml");
            Assert.Contains("title=\"Testing ", stored);
            Assert.Contains("invitee@mail.example", stored);
        }
    }
}
