/*
 * Tests that settings saved by AppStore in the application folder are read back, that unreadable
 * settings raise BuildError, that a reloaded sync's alert reaches the app, and how loggers set up
 * from XML or by hand behave. Each test begins with no RalraNia.xml beside the executable, because
 * the constructor deletes it and xUnit builds a fresh instance for every test. BuildApp is the
 * common path: it initialises AppStore, points it at the application folder and builds the App, so
 * calling it again after SaveAll rereads what was saved. Logger output is written to the shared
 * test Folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mitano.Common;
using Mitano.Model;
using Xunit;

namespace Mitano.Tests
{
    public class AppTests : TestData
    {
        internal static readonly string settings = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "RalraNia.xml");

        public AppTests()
        {
            File.Delete(settings);
        }

        /// <summary>Reads the settings (RalraNia.xml) from the application folder, as AppStore can be set to.</summary>
        internal static App BuildApp()
        {
            // The location is set between Initialise and Build so that Build reads RalraNia.xml
            // from the application folder.
            AppStore.Initialise();
            AppStore.StoreLocation = StoreLocations.ApplicationFolder;
            return (AppStore.Build() as AppStorePersist).App;
        }

        [Fact]
        public void FirstStartGivesEmptySettingsAndASavedSyncIsReadBack()
        {
            App app = BuildApp();
            Assert.False(AppStore.BuildError);
            Assert.Empty(app.Syncs);

            // A Notes 8 calendar on the left and Google on the right, synced both ways; the checks
            // below compare each of these against the reread settings.
            Sync sync = NewSync(new CalendarNotes8 { Server = "Mail01", Account = "mail\\alice.nsf" }, Google("alice@mail.example", "a1"), SyncDirection.Both);
            sync.Name = "Work";
            app.Syncs.Add(sync);
            AppStore.SaveAll();
            Assert.True(File.Exists(settings));

            // A second build rereads the file just written, so the assertions test the round trip
            // and not the objects still in memory.
            App loaded = BuildApp();
            Assert.Single(loaded.Syncs);
            Assert.Equal("Work", loaded.Syncs[0].Name);
            Assert.Equal(SyncDirection.Both, loaded.Syncs[0].Direction);
            Assert.Equal(CalendarType.LotusNotes8, loaded.Syncs[0].Cal1Type);
            Assert.Equal("mail\\alice.nsf", loaded.Syncs[0].Cal1.Account);
            Assert.Equal(CalendarType.Google, loaded.Syncs[0].Cal2Type);
            Assert.Equal("a1", loaded.Syncs[0].Cal2.Password);
        }

        [Fact]
        public void UnreadableSettingsSetBuildError()
        {
            // Truncated XML with unclosed elements, which the build cannot parse.
            File.WriteAllText(settings, "<AppStore><App>");
            BuildApp();
            Assert.True(AppStore.BuildError);
            File.Delete(settings);
            // With the file gone a fresh build clears BuildError again, so the flag reflects only
            // the latest build.
            BuildApp();
            Assert.False(AppStore.BuildError);
        }

        [Fact]
        public void SyncAlertOfALoadedSyncReachesTheApp()
        {
            App app = BuildApp();
            app.Syncs.Add(new Sync());
            AppStore.SaveAll();
            // The alert is tested on a sync read back from the file rather than on the one added
            // in memory.
            app = BuildApp();
            object sender = null;
            app.SyncAlert += (s, e) => sender = s;
            // An empty item list still raises the alert; the assertion checks only that the sender
            // is the reloaded sync.
            app.Syncs[0].OnTimerCallBack(new System.Collections.Generic.List<CalendarItem>());
            Assert.Same(app.Syncs[0], sender);
        }

        [Fact]
        public void LoggersXmlCallLoggerTracesTheSyncsCalendars()
        {
            string config = Path.Combine(Folder, "Loggers.xml");
            string calls = Path.Combine(Folder, "calls.log");
            // IncludeTypes limits the call logger to CalendarGoogle, while ExcludeTypes names a
            // type that does not exist.
            File.WriteAllText(config, "<Loggers xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><List>" +
                "<Logger xsi:type='CallLogger' Level='Trace' LogFile='" + calls + "' IncludeTypes='Mitano.Model.CalendarGoogle' ExcludeTypes='NoSuchType' /></List></Loggers>");
            LogManager.Load(config);
            Logger callLogger = LogManager.GetLoggers().List[0];
            // The logger joins the loggers Sync wraps its calendars with.
            Loggers syncLog = (Loggers)typeof(Sync).GetField("log", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            syncLog.AddLogger(callLogger);
            // Alice's feed holds one entry and Bob's account none, and the sync below copies left
            // to right, from Alice to Bob.
            Seed("google.xml", "<google><account email='alice@mail.example' password='a1'><feed url='http://www.google.com/calendar/feeds/default/private/full'>" +
                "<entry id='e1' uid='u1' title='Planning'><when startTime='" + At(2) + "' endTime='" + At(3) + "'/><who email='alice@mail.example'/></entry></feed></account>" +
                "<account email='bob@mail.example' password='b1'/></google>");
            try
            {
                Sync sync = NewSync(Google("alice@mail.example", "a1"), Google("bob@mail.example", "b1"), SyncDirection.LeftToRight);
                Assert.Equal("(Succeeded) 1 items added, 1 items updated", Run(sync));
                StringWriter saved = new StringWriter();
                new System.Xml.Serialization.XmlSerializer(typeof(Sync)).Serialize(saved, sync);
                // Serialising the sync shows Bob's calendar stored with the feed address as Server
                // and his email as Account.
                Assert.Contains("<Cal2 xsi:type=\"CalendarGoogle\" Server=\"http://www.google.com/calendar/feeds/default/private/full\" Account=\"bob@mail.example\"", saved.ToString());
            }
            finally
            {
                // The logger is taken out of Sync's static list and disposed in finally even if
                // the sync fails, since that static list outlives this test.
                syncLog.List.Remove(callLogger);
                callLogger.Dispose();
                LogManager.Load(Path.Combine(Folder, "none.xml"));
            }
            // The log is read after Dispose; it must hold a Call line with the arguments
            // GetEntries got and a Return line with its result.
            string log = File.ReadAllText(calls);
            Assert.Contains("(Call  ) Mitano.Model.CalendarGoogle.GetEntries(Options=\"Mitano.Model.ItemOptions\", SyncBack=\"1\", SyncForward=\"2\")", log);
            Assert.Contains("(Return) Mitano.Model.CalendarGoogle.GetEntries -> True", log);
        }

        [Fact]
        public void AFileLoggerNumbersItsRunsAndKeepsTheNewest()
        {
            StringWriter saved = new StringWriter();
            // Append = false has to survive an XML round trip through the serializer.
            new System.Xml.Serialization.XmlSerializer(typeof(FileLogger)).Serialize(saved, new FileLogger { Append = false });
            FileLogger logger = (FileLogger)new System.Xml.Serialization.XmlSerializer(typeof(FileLogger)).Deserialize(new StringReader(saved.ToString()));
            Assert.False(logger.Append);

            string folder = Environment.CurrentDirectory;
            // The current folder is moved to the test folder so the relative LogFile lands there;
            // finally puts it back.
            Environment.CurrentDirectory = Folder;
            try
            {
                logger.LogFile = "run.log";
                logger.Rollover = FileLoggerRollover.Execution;
                logger.Keep = 1;
                logger.Level = LogLevel.Information;
                // With Execution rollover the first run writes run 1.log, which the copy below
                // relies on.
                logger.Write(LogLevel.Information, null, "first", null);
                logger.Close();
                // A copied log shares its last write time.
                File.Copy("run 1.log", "run 0.log");
                DateTime earlier = DateTime.Now.AddHours(-1);
                // Both older logs get the same time, an hour back, so neither is newer than the
                // other.
                File.SetLastWriteTime("run 1.log", earlier);
                File.SetLastWriteTime("run 0.log", earlier);
                // The second run writes run 2.log; with Keep = 1 both older logs go despite their
                // tied times, leaving only run 2.log for the check below.
                logger.Write(LogLevel.Information, null, "second", null);
                logger.Close();
            }
            finally
            {
                Environment.CurrentDirectory = folder;
            }
            Assert.Equal(new[] { "run 2.log" }, Directory.GetFiles(Folder, "run*").Select(Path.GetFileName));
        }
    }
}
