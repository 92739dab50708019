using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mitano.Forms;
using Mitano.Model;
using Xunit;

namespace Mitano.Tests
{
    /// <summary>A script the Run Script tests load from this assembly.</summary>
    public class CountSyncsScript : IScript
    {
        public void Initialize(App app, OutputWriter output)
        {
            output.WriteFormat("Syncs: {0}", app.Syncs.Count);
        }
    }

    public class Form1Tests : TestData
    {
        Form1 form;
        App app;

        public Form1Tests()
        {
            File.Delete(AppTests.settings);
            app = AppTests.BuildApp();
            form = new Form1();
        }

        public override void Dispose()
        {
            form.Dispose();
            base.Dispose();
        }

        T get<T>(string Name)
        {
            return (T)typeof(Form1).GetField(Name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        void call(string Name, params object[] Args)
        {
            typeof(Form1).GetMethod(Name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, Args);
        }

        void click(string Handler)
        {
            call(Handler, this, EventArgs.Empty);
        }

        void chooseType(CalendarType Type)
        {
            ComboBox combo = get<ComboBox>("comboType");
            combo.SelectedItem = combo.Items.Cast<DictionaryEntry>().Single(e => (CalendarType)e.Key == Type);
            click("comboType_SelectionChangeCommitted");
        }

        [Fact]
        public void ChangingACalendarsTypeKeepsServerAccountAndPassword()
        {
            click("buttonNew_Click");
            Sync sync = get<Sync>("sync");
            get<TextBox>("textServer").Text = "Mail01/Acme";
            get<TextBox>("textAccount").Text = "mail\\alice.nsf";
            get<TextBox>("textPassword").Text = "id1";
            chooseType(CalendarType.LotusNotes6);
            Assert.IsType<CalendarNotes6>(sync.Cal1);
            Assert.Equal(new[] { "Mail01/Acme", "mail\\alice.nsf", "id1" }, new[] { sync.Cal1.Server, sync.Cal1.Account, sync.Cal1.Password });
            Assert.IsType<Mitano.Controls.AdvancedNotes>(get<Panel>("panelAdvanced").Controls[0]);

            get<RadioButton>("radioCal2").Checked = true;
            get<TextBox>("textAccount").Text = "bob@mail.example";
            chooseType(CalendarType.MicrosoftOutlook);
            Assert.IsType<CalendarOutlook>(sync.Cal2);
            Assert.Equal("bob@mail.example", sync.Cal2.Account);
        }

        [Fact]
        public void ARunScriptGetsTheAppAndWritesToTheOutputList()
        {
            click("buttonNew_Click");
            call("runScript", typeof(CountSyncsScript).Assembly.Location);
            Assert.EndsWith(" Syncs: 1", (string)get<ListBox>("listBoxOutput").Items[0]);
        }

        [Fact]
        public void TheRecentScriptsKeepTheNewestFiveAndTheRestOfTheMenu()
        {
            Mitano.Controls.AppStoreMRU mru = get<Mitano.Controls.AppStoreMRU>("appStoreMRU1");
            ToolStripItemCollection menu = ((ToolStripMenuItem)get<ToolStripSeparator>("mruToolStripSeparator").OwnerItem).DropDownItems;
            ToolStripItem[] before = menu.Cast<ToolStripItem>().ToArray();

            foreach (string script in new[] { "a.dll", "b.dll", "c.dll", "d.dll", "e.dll", "f.dll" })
                mru.AddFile(script);
            Assert.Equal(new[] { "f.dll", "e.dll", "d.dll", "c.dll", "b.dll" }, mru.Files);
            Assert.Equal(before.Length + 6, menu.Count);

            foreach (string script in mru.Files.ToArray())
                mru.RemoveFile(script);
            Assert.Equal(before, menu.Cast<ToolStripItem>().ToArray());
        }

        [Fact]
        public void EntriesAreListedWithTheirMatchAndSavedToTheDebugFile()
        {
            Seed("google.xml", "<google><account email='alice@mail.example' password='a1'><feed url='http://www.google.com/calendar/feeds/default/private/full'>" +
                "<entry id='e1' uid='u1' title='Planning'><content>Q&amp;A &lt;late&gt;</content><when startTime='" + At(2) + "' endTime='" + At(3) + "'><reminder minutes='10' method='alert'/><reminder minutes='30' method='email'/></when><who email='alice@mail.example'/></entry>" +
                "<entry id='e2' uid='u2' title='R&amp;D &lt;review&gt;'><recurrence>DTSTART:20261215T090000Z&#10;RRULE:FREQ=WEEKLY</recurrence><when startTime='" + At(5) + "' endTime='" + At(6) + "'/><who email='alice@mail.example'/></entry></feed></account>" +
                "<account email='bob@mail.example' password='b1'/></google>");
            Sync sync = NewSync(Google("alice@mail.example", "a1"), Google("bob@mail.example", "b1"), SyncDirection.LeftToRight);
            app.Syncs.Add(sync);
            Run(sync);
            call("showSync", sync);

            click("buttonGetEntries_Click");
            ListBox list1 = get<ListBox>("listBoxEntries1"), list2 = get<ListBox>("listBoxEntries2");
            list1.SelectedIndex = 0;
            Assert.Same(list1.Items[0], get<PropertyGrid>("propertyGridEntry").SelectedObject);
            Assert.Equal(((CalendarItem)list1.Items[0]).Id, ((CalendarItem)list2.SelectedItem).Id);

            app.Options.DebugFile = Path.Combine(Folder, "Debug.xml");
            click("saveDebugFileToolStripMenuItem_Click");
            System.Xml.Linq.XElement debug = System.Xml.Linq.XElement.Load(app.Options.DebugFile);
            foreach (string side in new[] { "Cal1.Entries", "Cal2.Entries" })
                Assert.Equal(new[] { "Planning", "R&D <review>" }, debug.Element(side).Element("ArrayOfCalendarItem").Elements().Select(e => (string)e.Attribute("Title")).OrderBy(t => t));
            Assert.Equal(2, debug.Element("Cal1.Entries").Descendants("Alert").Count());
        }

        [Fact]
        public void ASecondLaunchIsDetectedAndSignalled()
        {
            string name = "RalraNia " + Guid.NewGuid();
            Assert.False(Mitano.Common.AppSingleton.IsAlreadyRunning(name, true));
            Assert.True(Mitano.Common.AppSingleton.IsAlreadyRunning(name, true));
            Mitano.Common.AppSingleton.SwitchTo(Program.WM_SHOWME);

            Assert.InRange(Program.WM_SHOWME, 0xC000, 0xFFFF);
        }

        [Fact]
        public void TheTimerSyncsOnlyWithinTheHours()
        {
            Func<int, int, int, bool> isSyncHour = (from, to, hour) => (bool)typeof(Form1).GetMethod("IsSyncHour", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { new Options { HourFrom = from, HourTo = to }, hour });
            Assert.True(isSyncHour(0, 0, 3));
            Assert.True(isSyncHour(8, 17, 8));
            Assert.False(isSyncHour(8, 17, 17));
            Assert.False(isSyncHour(8, 17, 7));
            Assert.True(isSyncHour(22, 6, 23));
            Assert.True(isSyncHour(22, 6, 5));
            Assert.False(isSyncHour(22, 6, 12));
        }
    }
}
