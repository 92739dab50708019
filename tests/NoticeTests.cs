using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Xml;
using Mitano.Controls;
using Mitano.Model;
using Xunit;

namespace Mitano.Tests
{
    public class NoticeTests : TestData
    {
        /// <summary>
        /// Local time to the second with no offset, matching the feed's startTime and endTime
        /// format.
        /// </summary>
        static string soon(int Seconds)
        {
            return DateTime.Now.AddSeconds(Seconds).ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// Title fills id, uid and title alike, and every entry ends 600 seconds from now whatever
        /// its start.
        /// </summary>
        static string entry(string Title, int Seconds)
        {
            return "<entry id='" + Title + "' uid='" + Title + "' title='" + Title + "'><when startTime='" + soon(Seconds) + "' endTime='" + soon(600) + "'/><who email='bob@mail.example'/></entry>";
        }

        [Fact]
        public void EntriesDueAtOneNoticeTimeShareTheAppsSyncAlert()
        {
            // Review and Standup start at 64 seconds and Lunch at 80. With a one-minute notice
            // window the first two fall due together about 4 seconds from now, and Lunch 16
            // seconds after that.
            Seed("google.xml", "<google><account email='alice@mail.example' password='a1'/><account email='bob@mail.example' password='b1'>" +
                "<feed url='http://www.google.com/calendar/feeds/default/private/full'>" + entry("Lunch", 80) + entry("Review", 64) + entry("Standup", 64) +
                "</feed></account></google>");
            App app = new App();
            Sync sync = NewSync(Google("alice@mail.example", "a1"), Google("bob@mail.example", "b1"), SyncDirection.LeftToRight);
            sync.ShowNotifyWindow = true;
            sync.NotifyWindowMinutes = 1;
            app.Syncs.Add(sync);
            app.BuildCompleted(true);
            SyncAlertEventArgs alert = null;
            ManualResetEvent raised = new ManualResetEvent(false);
            app.SyncAlert += (s, e) => { alert = e; raised.Set(); };

            Run(sync);
            // The 15-second wait covers the roughly 4 seconds before the shared notice time.
            Assert.True(raised.WaitOne(15000));
            // Lunch must stay out of the alert, so one alert carries exactly the items due at that
            // moment.
            Assert.Equal(new[] { "Review", "Standup" }, alert.Items.Select(i => i.Title));
            Assert.Equal(sync.NotifyWindowDuration, alert.Duration);
        }

        [Fact]
        public void ANearEnabledManualEventRaisesEventAlertAndAFarOneWaits()
        {
            Events events = new Events();
            // Far is 30 days ahead and Past an hour gone, so neither should trigger an alert.
            events.Add(new Event { Enabled = true, Title = "Far", StartTime = DateTime.Now.AddDays(30), AlertMinutes = 1 });
            events.Add(new Event { Enabled = true, Title = "Past", StartTime = DateTime.Now.AddHours(-1), AlertMinutes = 1 });
            EventAlertEventArgs alert = null;
            ManualResetEvent raised = new ManualResetEvent(false);
            events.EventAlert += (s, e) => { alert = e; raised.Set(); };
            // getNextEvents is private and is reached by name, so renaming it breaks this test.
            Action arm = () => typeof(Events).GetMethod("getNextEvents", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(events, null);

            arm();
            // A manual callback with only Far and Past must raise nothing.
            events.OnTimerCallBack(new List<Event>(events));
            Assert.Null(alert);

            // Off starts at the same moment as Tea but is disabled, so the single expected item
            // proves disabled events are skipped.
            events.Add(new Event { Enabled = false, Title = "Off", StartTime = DateTime.Now.AddSeconds(63), AlertMinutes = 1 });
            // 63 seconds minus one alert minute puts Tea's alert about 3 seconds out.
            events.Add(new Event { Enabled = true, Title = "Tea", StartTime = DateTime.Now.AddSeconds(63), AlertMinutes = 1, NotifyWindowDuration = 4 });
            arm();
            Assert.True(raised.WaitOne(15000));
            Assert.Equal("Tea", Assert.Single(alert.Items).Title);

            // Quick-add text with no words gives an empty title.
            Event blank = new Event { QuickAddText = " , " };
            Assert.Equal("", blank.Title);
        }

        [Fact]
        public void ANoticeClosedWhileItOpensStopsItsTimer()
        {
            FormNotify notice = new FormNotify();
            notice.Show("Review", 5);
            // The close handler runs straight after Show; the open timer must be stopped, not left
            // running.
            typeof(FormNotify).GetMethod("pictureBox1_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(notice, new object[] { null, EventArgs.Empty });
            System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)typeof(FormNotify).GetField("timer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(notice);
            Assert.False(timer.Enabled);
        }

        /// <summary>
        /// Writes a versions file offering the given version and returns the announced element, or
        /// null if nothing is raised within 3 seconds.
        /// </summary>
        XmlElement check(string Version)
        {
            string versions = Path.Combine(Folder, "Versions.xml");
            File.WriteAllText(versions, "<Mitano><RalraNia Name='RalraNia' Version='" + Version + "' Url='http://updates.example/' /></Mitano>");
            VersionChecker checker = new VersionChecker { Url = versions };
            XmlElement found = null;
            ManualResetEvent raised = new ManualResetEvent(false);
            checker.AppNewVersionAvailable += e => { found = e.AppXml; raised.Set(); };
            SynchronizationContext.SetSynchronizationContext(null);
            checker.CheckForNewVersion();
            raised.WaitOne(3000);
            return found;
        }

        [Fact]
        public void OnlyAHigherVersionIsAnnounced()
        {
            // 2.6 is the running version the checker reports, so 2.7 is announced and an equal 2.6
            // is not.
            Assert.Equal("2.6", check("2.7").GetAttribute("Current"));
            Assert.Null(check("2.6"));
        }
    }
}
