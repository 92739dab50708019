using System;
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
            Sync sync = NewSync(Google("alice@mail.example", "a1"), Google("bob@mail.example", "b1"), SyncDirection.LeftToRight);

            Assert.Equal("(Succeeded) 2 items added, 2 items updated", Run(sync));
            string stored = Stored("google.xml");
            Assert.Contains("Planning", stored.Substring(stored.IndexOf("bob@")));
            Assert.Equal("(Succeeded) No changes required", Run(sync));
        }
    }
}
