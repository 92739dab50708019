/*
 * Checks that one-way LeftToRight syncs between an Outlook calendar and a Google account copy only
 * the missing appointment in each direction and report no changes when run again. It also checks
 * that an Outlook calendar with no profile fails its connectivity test.
 */
using Mitano.Model;
using Xunit;

namespace Mitano.Tests
{
    public class OutlookTests : TestData
    {
        const string Feed = "http://www.google.com/calendar/feeds/default/private/full";

        [Fact]
        public void OutlookToGoogleAndBackAddNoDuplicates()
        {
            Seed("outlook.xml", "<outlook><appointment entryId='O1' subject='Board' start='" + At(2) + "' end='" + At(3) + "' location='HQ'><body>Minutes</body></appointment></outlook>");
            Seed("google.xml", "<google><account email='bob@mail.example' password='b1'><feed url='" + Feed + "'>" +
                "<entry id='g1' uid='g1' title='Gym'><when startTime='" + At(5) + "' endTime='" + At(6) + "'/><who email='bob@mail.example'/></entry></feed></account></google>");
            Sync toGoogle = NewSync(new CalendarOutlook { Server = "local", Account = "alice" }, Google("bob@mail.example", "b1"), SyncDirection.LeftToRight);

            Assert.Equal("(Succeeded) 1 items added, 1 items updated", Run(toGoogle));
            Assert.Contains("title=\"Board\"", Stored("google.xml"));
            // A second run over the same data must report no changes, so an appointment already
            // copied is not added again.
            Assert.Equal("(Succeeded) No changes required", Run(toGoogle));

            Sync toOutlook = NewSync(Google("bob@mail.example", "b1"), new CalendarOutlook { Server = "local", Account = "alice" }, SyncDirection.LeftToRight);
            // The reverse sync reads the Google account already written above, so it adds the
            // Google entry to Outlook.
            Assert.Equal("(Succeeded) 1 items added, 1 items updated", Run(toOutlook));
            Assert.Contains("subject=\"Gym\"", Stored("outlook.xml"));
            Assert.Equal("(Succeeded) No changes required", Run(toOutlook));
        }

        [Fact]
        public void NoProfileFailsTheTest()
        {
            CalendarOutlook outlook = new CalendarOutlook();
            // Empty arguments on a bare calendar give false instead of throwing, and the reason is
            // kept in TestException.
            Assert.False(outlook.TestConnectivity("", "", ""));
            Assert.Equal("Outlook has no default profile.", outlook.TestException.Message);
        }
    }
}
