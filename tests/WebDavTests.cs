/*
 * Tests the WebDAV calendar against a local WebDavServer on port 80, seeded with one account and
 * one calendar folder. With the domain-qualified user and the right password, connectivity
 * succeeds whether or not Server was set beforehand. A wrong password throws a WebException that
 * mentions 401. A Google-to-WebDAV sync connects without error but adds no entries, and the sync
 * ends with the NotImplementedException message as its error.
 */
using System;
using System.Net;
using Mitano.Model;
using WebDavStub;
using Xunit;

namespace Mitano.Tests
{
    /// <summary>
    /// The WebDAV stand-in listens on port 80 as the code's proxy, rpc.proxyhost.example, which the
    /// hosts file points at this machine (.ci/run adds it).
    /// </summary>
    public class WebDavTests : TestData
    {
        const string CalendarFolder = "http://exchange.acme.example/exchange/alice/Calendar";
        /// <summary>
        /// Each test instance gets its own server, started in the constructor and stopped in
        /// Dispose.
        /// </summary>
        WebDavServer server = new WebDavServer();

        public WebDavTests()
        {
            Seed("webdav.xml", "<webdav><account user='alice' domain='ACME' password='w1'/><folder path='/exchange/alice/Calendar' calendar='" + CalendarFolder + "'/></webdav>");
            server.Start(80);
        }

        public override void Dispose()
        {
            // The server is stopped before the base class deletes the data folder it was reading.
            server.Stop();
            base.Dispose();
        }

        [Fact]
        public void TestConnectivityChecksTheAccount()
        {
            CalendarWebDav webDav = new CalendarWebDav { Server = CalendarFolder };
            Assert.True(webDav.TestConnectivity(CalendarFolder, "ACME\\alice", "w1"));
            // A calendar with no Server set still tests the folder passed as an argument.
            Assert.True(new CalendarWebDav().TestConnectivity(CalendarFolder, "ACME\\alice", "w1"));
            // Unlike the Outlook case, a rejected login throws here instead of returning false.
            WebException ex = Assert.Throws<WebException>(() => webDav.TestConnectivity(CalendarFolder, "ACME\\alice", "wrong"));
            Assert.Contains("401", ex.Message);
        }

        [Fact]
        public void ASyncToWebDavConnectsButCannotAddItems()
        {
            Seed("google.xml", "<google><account email='bob@mail.example' password='b1'><feed url='http://www.google.com/calendar/feeds/default/private/full'>" +
                "<entry id='g1' uid='g1' title='Gym'><when startTime='" + At(2) + "' endTime='" + At(3) + "'/><who email='bob@mail.example'/></entry></feed></account></google>");
            CalendarWebDav webDav = new CalendarWebDav { Server = CalendarFolder, Account = "ACME\\alice", Password = "w1" };
            Sync sync = NewSync(Google("bob@mail.example", "b1"), webDav, SyncDirection.LeftToRight);

            // The returned message is not checked, and the assertions read the calendar's state
            // and the sync's stats instead.
            Run(sync);
            Assert.Null(webDav.ConnectException);
            Assert.Empty(webDav.Entries);
            Assert.Equal(new NotImplementedException().Message, sync.Stats.SyncError);
        }
    }
}
