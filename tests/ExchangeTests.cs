using System;
using System.Linq;
using Mitano.Model;
using Xunit;

namespace Mitano.Tests
{
    public class ExchangeTests : TestData
    {
        const string Url = "https://mail.acme.example/ews/exchange.asmx";

        void seed(string Appointments)
        {
            Seed("exchange.xml", "<exchange><mailbox url='" + Url + "' user='alice' domain='ACME' password='x1'>" + Appointments + "</mailbox></exchange>");
            Seed("google.xml", "<google><account email='bob@mail.example' password='b1'/></google>");
        }

        CalendarExchange exchange()
        {
            return new CalendarExchange { Server = Url, Account = "ACME\\alice", Password = "x1" };
        }

        [Fact]
        public void ExchangeToGoogleFoldsASeriesIntoOneItem()
        {
            seed("<appointment id='s1' subject='Standup' start='" + At(1) + "' end='" + At(1.5) + "' location='Room 2'>" +
                "<attendee kind='required' address='carol@acme.example' response='Accept'/>" +
                "<recurrence pattern='DailyPattern' start='" + At(1) + "' count='10' Interval='1'/></appointment>" +
                "<appointment id='m1' subject='Offsite' start='" + At(30) + "' end='" + At(32) + "'><body>Bring laptops</body></appointment>");
            Sync sync = NewSync(exchange(), Google("bob@mail.example", "b1"), SyncDirection.LeftToRight);

            Assert.Equal("(Succeeded) 2 items added, 2 items updated", Run(sync));
            CalendarItem series = sync.Cal1.Entries.Single(e => e.Title == "Standup");
            Assert.True(series.EventTimes.Count > 1);
            Assert.IsType<RecurInfoExchange>(series.RecurInfo);
            string google = Stored("google.xml");
            Assert.Contains("FREQ=DAILY", google);
            Assert.Contains("Bring laptops", google);
            Assert.Contains(CalendarItem.SyncIdName, Stored("exchange.xml"));
            Assert.DoesNotContain("added", Run(sync));
        }

        [Fact]
        public void GoogleToExchangeSavesNewAppointments()
        {
            seed("");
            Seed("google.xml", "<google><account email='bob@mail.example' password='b1'><feed url='http://www.google.com/calendar/feeds/default/private/full'>" +
                "<entry id='g1' uid='g1' title='Dentist'><content>Check-up</content><when startTime='" + At(3) + "' endTime='" + At(4) + "'/><who email='bob@mail.example'/></entry></feed></account></google>");
            Sync sync = NewSync(Google("bob@mail.example", "b1"), exchange(), SyncDirection.LeftToRight);

            Assert.Equal("(Succeeded) 1 items added, 1 items updated", Run(sync));
            string stored = Stored("exchange.xml");
            Assert.Contains("subject=\"Dentist\"", stored);
            Assert.Contains("Check-up", stored);
            Assert.Equal("(Succeeded) No changes required", Run(sync));
        }

        [Fact]
        public void AWrongPasswordIsReportedAsInvalidAccount()
        {
            seed("");
            Assert.True(new CalendarExchange().TestConnectivity(Url, "ACME\\alice", "x1"));
            Exception ex = Assert.Throws<Exception>(() => new CalendarExchange().TestConnectivity(Url, "ACME\\alice", "wrong"));
            Assert.Equal("Invalid account and/or password", ex.Message);
        }
    }
}
