/*
 * Drives the main window over the shared App from AppStore: it lists the syncs, shows the selected
 * sync's settings, its two calendars, their entries and its history, and edits the options and
 * manual events. The field sync holds the selection, and showSync switches it, moving the lock and
 * the CalendarClassChanged subscription from the old sync to the new one. Form1_Load starts two
 * timers: timerSync runs every sync within the allowed hours, and timerRefresh copies status text
 * into the list. Alerts from syncs and events reach the UI thread through BeginInvoke, and scripts
 * are loaded from assemblies and given the app and an output list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Mitano.Common;
using Mitano.Controls;
using Mitano.Forms;
using Mitano.Model;

namespace Mitano
{
    /// <summary>
    /// The main window: the syncs, the selected sync's settings, calendars, entries and history,
    /// the options, manual events and script output.
    /// </summary>
    public partial class Form1 : Form
    {
        private static Loggers log = LogManager.GetLoggers();

        private App app;
        private Sync sync;
        /// <summary>
        /// loading is true while showCalendar fills the fields, so the TextChanged handlers do not
        /// write those values back into the calendar.
        /// </summary>
        private bool loading;
        /// <summary>
        /// selecting is true while one entry list sets the other's selection, so the handler that
        /// this raises does not answer back.
        /// </summary>
        private bool selecting;

        public Form1()
        {
            app = AppStore.App;
            InitializeComponent();
            // Every calendar type except Undefined is offered, each as a DictionaryEntry of the
            // enum value and its string value; showCalendar finds the row by that Key.
            foreach (CalendarType type in Enum.GetValues(typeof(CalendarType)))
                if (type != CalendarType.Undefined)
                    comboType.Items.Add(new DictionaryEntry(type, StringEnum.GetStringValue(type)));
        }

        /// <summary>
        /// The hours in which the timer syncs: HourFrom up to HourTo, past midnight when HourTo is
        /// the smaller; equal hours (both 0 by default) mean any hour.
        /// </summary>
        internal static bool IsSyncHour(Options Options, int Hour)
        {
            if (Options.HourFrom == Options.HourTo)
                return true;
            // Example: HourFrom 9 and HourTo 17 sync from 9:00 through 16:59, and hour 17 is out.
            if (Options.HourFrom < Options.HourTo)
                return Hour >= Options.HourFrom && Hour < Options.HourTo;
            // Wrapping range: HourFrom 22 and HourTo 6 accept hours 22, 23 and 0 to 5, and reject
            // 6 to 21.
            return Hour >= Options.HourFrom || Hour < Options.HourTo;
        }

        protected override void WndProc(ref Message m)
        {
            // On the WM_SHOWME message from Program, the hidden or minimized window is shown,
            // restored and brought to the front; the message still goes on to base.WndProc.
            if (m.Msg == Program.WM_SHOWME)
            {
                Show();
                if (WindowState == FormWindowState.Minimized)
                    WindowState = FormWindowState.Normal;
                Activate();
            }
            base.WndProc(ref m);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            if (AppStore.BuildError)
            {
                MessageBox.Show(Properties.Resources.BuildError + " " + AppStore.BuildException.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Ends at once, so the unreadable settings file is not overwritten on exit.
                Environment.Exit(1);
            }

            // When a master password is set, it must be given before anything loads. Retry from
            // the ask dialog resets the app without the password; any result other than OK or
            // Retry closes the window, and the return skips the event wiring and the timers.
            if (app.Options.HasPassword)
            {
                DialogResult result = new FormAskPassword().ShowDialog(app);
                if (result == DialogResult.Retry)
                    app.RemovePasswordAndReset();
                else if (result != DialogResult.OK)
                {
                    Close();
                    return;
                }
            }

            app.SyncAlert += new SyncAlertEventHandler(app_SyncAlert);
            app.Events.EventAlert += new EventAlertEventHandler(Events_EventAlert);
            if (app.Options.UseManualEvents)
                app.Events.getNextEvents();
            if (app.Options.CheckForNewVersion)
                versionChecker1.CheckForNewVersion();

            propertyGridOptions.SelectedObject = app.Options;
            refreshSyncs();
            refreshEvents();
            // SyncInterval is in minutes, so 15 gives 900000 ms; Timer.Interval accepts only
            // positive values.
            timerSync.Interval = app.Options.SyncInterval * 60000;
            timerSync.Start();
            timerRefresh.Start();
        }

        #region Syncs

        private void refreshSyncs()
        {
            // The selection is copied first because clearing and reselecting list items can raise
            // SelectedIndexChanged, which runs showSync and overwrites the field sync.
            Sync selected = sync;
            listViewSyncs.Items.Clear();
            foreach (Sync s in app.Syncs)
            {
                ListViewItem item = new ListViewItem(new string[] { s.Name, s.LastSyncText, s.LastSyncMsg });
                item.Tag = s;
                listViewSyncs.Items.Add(item);
                if (s == selected)
                    item.Selected = true;
            }
            // A sync that is no longer in app.Syncs, such as one just deleted, leaves nothing
            // selected; otherwise the kept sync is shown again.
            showSync(app.Syncs.Contains(selected) ? selected : null);
        }

        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            // Rows are matched to their syncs through each item's Tag, so status text from running
            // syncs appears without rebuilding the list or losing the selection.
            foreach (ListViewItem item in listViewSyncs.Items)
            {
                Sync s = (Sync)item.Tag;
                setText(item.SubItems[0], s.Name);
                setText(item.SubItems[1], s.LastSyncText);
                setText(item.SubItems[2], s.LastSyncMsg);
            }
            // Only a change in the number of history rows reloads the history list.
            if (sync != null && listBoxHistory.Items.Count != sync.History.Count)
                refreshHistory();
        }

        private void setText(ListViewItem.ListViewSubItem item, string text)
        {
            // Only differing text is assigned, so unchanged cells are left as they are on every
            // tick.
            if (item.Text != text)
                item.Text = text;
        }

        private void timerSync_Tick(object sender, EventArgs e)
        {
            // The interval is read again on each tick, and the hour test uses local time, so ticks
            // outside the sync hours pass without a run.
            timerSync.Interval = app.Options.SyncInterval * 60000;
            if (IsSyncHour(app.Options, DateTime.Now.Hour))
                app.SyncAll();
        }

        private void listViewSyncs_SelectedIndexChanged(object sender, EventArgs e)
        {
            showSync(listViewSyncs.SelectedItems.Count == 0 ? null : (Sync)listViewSyncs.SelectedItems[0].Tag);
        }

        private void showSync(Sync selected)
        {
            // The previous sync is unlocked and unsubscribed before the new one is taken, so a
            // repeated call with the same sync still ends with a single subscription.
            if (sync != null)
            {
                sync.Unlock();
                sync.CalendarClassChanged -= new EventHandler(sync_CalendarClassChanged);
            }
            sync = selected;
            if (sync != null)
                sync.CalendarClassChanged += new EventHandler(sync_CalendarClassChanged);
            // All four sync tabs are enabled only while a sync is selected; with null, every view
            // below is cleared.
            tabSync.Enabled = tabCalendar.Enabled = tabEntries.Enabled = tabHistory.Enabled = sync != null;
            propertyGridSync.SelectedObject = sync;
            showCalendar();
            showEntries();
            refreshHistory();
        }

        private void sync_CalendarClassChanged(object sender, EventArgs e)
        {
            // A change of calendar class rebuilds the calendar tab and refreshes the grid, so the
            // values it shows match the new calendar.
            showCalendar();
            propertyGridSync.Refresh();
        }

        private void buttonNew_Click(object sender, EventArgs e)
        {
            // Setting sync before refreshSyncs makes the new entry the selected row.
            sync = new Sync();
            app.Syncs.Add(sync);
            refreshSyncs();
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (sync == null)
                return;
            // The unlock happens here because sync is cleared before refreshSyncs, so showSync has
            // no previous sync to unlock.
            sync.Unlock();
            app.Syncs.Remove(sync);
            sync = null;
            refreshSyncs();
        }

        private void buttonSyncNow_Click(object sender, EventArgs e)
        {
            if (sync != null)
                sync.Start();
        }

        private void buttonSyncAll_Click(object sender, EventArgs e)
        {
            app.SyncAll();
        }

        /// <summary>
        /// While its settings or calendars are being edited the sync is locked, so no run starts on it.
        /// </summary>
        private void settings_Enter(object sender, EventArgs e)
        {
            if (sync != null)
                sync.Lock();
        }

        private void settings_Leave(object sender, EventArgs e)
        {
            // Leaving the settings ends the lock taken in settings_Enter; showSync also unlocks a
            // sync that is switched away from.
            if (sync != null)
                sync.Unlock();
        }

        private void refreshHistory()
        {
            // Rows are rebuilt in History order, each as the time and the message separated by two
            // spaces.
            listBoxHistory.Items.Clear();
            if (sync != null)
                foreach (SyncHistory history in sync.History)
                    listBoxHistory.Items.Add(string.Format("{0}  {1}", history.When, history.Message));
        }

        #endregion

        #region Calendars

        private CalendarBase calendar
        {
            get
            {
                if (sync == null)
                    return null;
                // radioCal1 picks Cal1, and otherwise Cal2 is used; the result is null when no
                // sync is selected.
                return radioCal1.Checked ? sync.Cal1 : sync.Cal2;
            }
        }

        private void showCalendar()
        {
            // Every return path sets loading back to false; otherwise later edits in the boxes
            // would be ignored.
            loading = true;
            CalendarBase cal = calendar;
            // The previous calendar's advanced control and test result are removed first.
            panelAdvanced.Controls.Clear();
            labelTest.Text = "";
            if (cal == null)
            {
                comboType.SelectedIndex = -1;
                textServer.Text = textAccount.Text = textPassword.Text = labelInformation.Text = "";
                loading = false;
                return;
            }
            DictionaryEntry type = radioCal1.Checked ? sync.Cal1TypeDE : sync.Cal2TypeDE;
            // Starting at -1 leaves the box blank when the type is not in the list, such as
            // Undefined; the Key comparison matches the boxed enum values.
            comboType.SelectedIndex = -1;
            for (int i = 0; i < comboType.Items.Count; i++)
                if (((DictionaryEntry)comboType.Items[i]).Key.Equals(type.Key))
                    comboType.SelectedIndex = i;
            textServer.Text = cal.Server;
            textAccount.Text = cal.Account;
            // The password is stored encrypted and is decrypted for display; an empty one is shown
            // empty without calling Decrypt.
            textPassword.Text = string.IsNullOrEmpty(cal.Password) ? "" : App.EncryptionProvider.Decrypt(cal.Password);
            labelInformation.Text = cal.Information;
            // Calendars with advanced properties supply their own control for the panel.
            if (cal is IHasAdvancedProperties)
                panelAdvanced.Controls.Add(((IHasAdvancedProperties)cal).GetAdvancedControl(cal));
            loading = false;
        }

        private void radioCal_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons raise CheckedChanged on a switch, but only the newly checked one
            // redraws, so showCalendar runs once.
            if (((RadioButton)sender).Checked)
                showCalendar();
        }

        private void comboType_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SelectionChangeCommitted fires only on a user choice, not on the SelectedIndex set
            // in showCalendar, so no loading check is needed here.
            if (sync == null || comboType.SelectedItem == null)
                return;
            if (radioCal1.Checked)
                sync.Cal1TypeDE = (DictionaryEntry)comboType.SelectedItem;
            else
                sync.Cal2TypeDE = (DictionaryEntry)comboType.SelectedItem;
        }

        private void textServer_TextChanged(object sender, EventArgs e)
        {
            if (!loading && calendar != null)
                calendar.Server = textServer.Text;
        }

        private void textAccount_TextChanged(object sender, EventArgs e)
        {
            if (!loading && calendar != null)
                calendar.Account = textAccount.Text;
        }

        private void textPassword_TextChanged(object sender, EventArgs e)
        {
            // Each keystroke stores the whole text newly encrypted, so this box gives the calendar
            // only the encrypted form.
            if (!loading && calendar != null)
                calendar.Password = App.EncryptionProvider.Encrypt(textPassword.Text);
        }

        private void buttonTest_Click(object sender, EventArgs e)
        {
            CalendarBase cal = calendar;
            if (cal == null)
                return;
            try
            {
                // The test uses the saved values, not the boxes, and a null password reaches
                // Decrypt as an empty string. A false result shows TestException's message when
                // there is one; a thrown exception is logged and its message shown.
                if (cal.TestConnectivity(cal.Server, cal.Account, App.EncryptionProvider.Decrypt(cal.Password ?? "")))
                    labelTest.Text = "Connection succeeded";
                else
                    labelTest.Text = "Connection failed: " + (cal.TestException == null ? "" : cal.TestException.Message);
            }
            catch (Exception ex)
            {
                log.Write(LogLevel.Error, ex);
                labelTest.Text = "Connection failed: " + ex.Message;
            }
        }

        #endregion

        #region Entries

        private void showEntries()
        {
            listBoxEntries1.Items.Clear();
            listBoxEntries2.Items.Clear();
            // The entry grid is cleared together with both lists, and items are listed in each
            // calendar's Entries order.
            propertyGridEntry.SelectedObject = null;
            if (sync == null)
                return;
            foreach (CalendarItem item in sync.Cal1.Entries)
                listBoxEntries1.Items.Add(item);
            foreach (CalendarItem item in sync.Cal2.Entries)
                listBoxEntries2.Items.Add(item);
        }

        private void buttonGetEntries_Click(object sender, EventArgs e)
        {
            if (sync == null)
                return;
            // The wait cursor is restored in finally even if GetEntries throws; in that case the
            // lists are not refreshed.
            Cursor = Cursors.WaitCursor;
            try
            {
                sync.GetEntries(true);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            showEntries();
        }

        private void buttonSaveEntries_Click(object sender, EventArgs e)
        {
            if (sync != null)
                sync.Save();
        }

        private void buttonReleaseEntries_Click(object sender, EventArgs e)
        {
            if (sync == null)
                return;
            // After the release, both lists are rebuilt from the calendars' Entries.
            sync.ReleaseEntries(true);
            showEntries();
        }

        private void listBoxEntries_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Setting the other list's SelectedIndex below raises this handler for that list;
            // selecting stops it from matching back and changing the grid.
            if (selecting)
                return;
            ListBox list = (ListBox)sender;
            ListBox other = list == listBoxEntries1 ? listBoxEntries2 : listBoxEntries1;
            CalendarItem item = list.SelectedItem as CalendarItem;
            propertyGridEntry.SelectedObject = item;
            if (item == null)
                return;
            FindRow row = findRow(other, item.Id);
            selecting = true;
            // Example: clicking an item with Id X in list 1 selects the row in list 2 that has Id
            // X, or clears list 2's selection when no row has it.
            other.SelectedIndex = row.match ? row.index : -1;
            selecting = false;
        }

        /// <summary>
        /// The row of the list whose entry has the given sync id.
        /// </summary>
        private FindRow findRow(ListBox List, Guid Id)
        {
            FindRow row = new FindRow();
            // An empty Id stops the loop at once, so entries without a sync id never pair with
            // each other; without a match, row keeps match false.
            for (int i = 0; i < List.Items.Count && Id != Guid.Empty; i++)
                if (((CalendarItem)List.Items[i]).Id == Id)
                {
                    row.match = true;
                    row.index = i;
                    break;
                }
            return row;
        }

        #endregion

        #region Notices

        private void app_SyncAlert(object sender, SyncAlertEventArgs e)
        {
            StringBuilder text = new StringBuilder();
            foreach (CalendarItem item in e.Items)
                text.AppendFormat("{0}\r\n{1}\r\n", item.Title, item.FirstDate);
            // BeginInvoke queues the notice onto the form's thread without making the raising code
            // wait. All items of one alert share a single notice, each item written as a title
            // line and a first-date line.
            BeginInvoke(new Action<string, int>(showNotify), text.ToString(), e.Duration);
        }

        private void Events_EventAlert(object sender, EventAlertEventArgs e)
        {
            // Unlike a sync alert, each event gets its own notice, shown for its
            // NotifyWindowDuration.
            foreach (Event item in e.Items)
                BeginInvoke(new Action<string, int>(showNotify), string.Format("{0}\r\n{1}", item.Title, item.StartTime), item.NotifyWindowDuration);
        }

        private void showNotify(string Message, int Duration)
        {
            new FormNotify().Show(Message, Duration);
        }

        private void versionChecker1_AppNewVersionAvailable(NewVersionEventArgs e)
        {
            new FormNotifyNewVersion(e.AppXml);
        }

        #endregion

        #region Events

        private void refreshEvents()
        {
            // The tab title marks manual events as off when they are disabled. The list keeps
            // app.Events order, so a list index is also an event index.
            tabEvents.Text = app.Options.UseManualEvents ? "Events" : "Events (off)";
            listBoxEvents.Items.Clear();
            foreach (Event item in app.Events)
                listBoxEvents.Items.Add(item.Title ?? "");
        }

        private void buttonAddEvent_Click(object sender, EventArgs e)
        {
            Event item = new Event();
            // A new event starts enabled, with AlertMinutes 5 and NotifyWindowDuration 3, and
            // takes its text from the quick-add box.
            item.Enabled = true;
            item.AlertMinutes = 5;
            item.NotifyWindowDuration = 3;
            item.QuickAddText = textQuickAdd.Text;
            app.Events.Add(item);
            textQuickAdd.Text = "";
            refreshEvents();
            // Selecting the last row, which is the new event, fires SelectedIndexChanged, and that
            // puts the event in the grid.
            listBoxEvents.SelectedIndex = app.Events.Count - 1;
        }

        private void buttonDeleteEvent_Click(object sender, EventArgs e)
        {
            if (listBoxEvents.SelectedIndex < 0)
                return;
            // The list index is used directly on app.Events, which relies on refreshEvents keeping
            // both in the same order; the next alerts are then recomputed.
            app.Events.RemoveAt(listBoxEvents.SelectedIndex);
            propertyGridEvent.SelectedObject = null;
            refreshEvents();
            rearmEvents();
        }

        private void listBoxEvents_SelectedIndexChanged(object sender, EventArgs e)
        {
            propertyGridEvent.SelectedObject = listBoxEvents.SelectedIndex < 0 ? null : app.Events[listBoxEvents.SelectedIndex];
        }

        private void propertyGridEvent_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // refreshEvents clears the list and its selection, so the index is restored
            // afterwards; a changed title appears at once.
            int selected = listBoxEvents.SelectedIndex;
            refreshEvents();
            listBoxEvents.SelectedIndex = selected;
            rearmEvents();
        }

        private void rearmEvents()
        {
            // Alerts are recomputed only when manual events are on.
            if (app.Options.UseManualEvents)
                app.Events.getNextEvents();
        }

        private void propertyGridOptions_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Option changes take effect at once: the sync timer gets the new interval, and the
            // events tab title and the next alerts are updated.
            timerSync.Interval = app.Options.SyncInterval * 60000;
            refreshEvents();
            rearmEvents();
        }

        #endregion

        #region Menu

        private void saveDebugFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sync == null)
                return;
            // The selected sync is written to the file path named by the DebugFile option.
            sync.Save(app.Options.DebugFile);
        }

        private void runScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                runScript(openFileDialog1.FileName);
        }

        private void appStoreMRU1_RecentFileSelected(object sender, RecentFileEventArgs e)
        {
            runScript(e.Filename);
        }

        /// <summary>
        /// Every public IScript in the assembly is created and handed the app and the output list.
        /// </summary>
        private void runScript(string Filename)
        {
            // Output goes to listBoxOutput, and the Output tab is brought forward before anything
            // runs.
            OutputWriter output = new OutputWriter(listBoxOutput);
            tabControl1.SelectedTab = tabOutput;
            try
            {
                // Interfaces count as abstract, so only concrete classes are created, and each
                // needs a public parameterless constructor. A load failure or an exception from
                // any script stops the loop and is logged and written to the output, so later
                // types in the assembly do not run.
                foreach (Type type in Assembly.LoadFrom(Filename).GetExportedTypes())
                    if (typeof(IScript).IsAssignableFrom(type) && !type.IsAbstract)
                        ((IScript)Activator.CreateInstance(type)).Initialize(app, output);
            }
            catch (Exception ex)
            {
                log.Write(LogLevel.Error, ex);
                output.Write(ex.Message);
            }
        }

        private void passwordToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Set is offered only when there is no password; change and remove are offered only
            // when there is one.
            setPasswordToolStripMenuItem.Enabled = !app.Options.HasPassword;
            changePasswordToolStripMenuItem.Enabled = app.Options.HasPassword;
            removePasswordToolStripMenuItem.Enabled = app.Options.HasPassword;
        }

        private void setPasswordToolStripMenuItem_Click(object sender, EventArgs e)
        {
            app.SetPasswordDialog();
            // After the dialog, the password box is reloaded through App.EncryptionProvider.
            showCalendar();
        }

        private void changePasswordToolStripMenuItem_Click(object sender, EventArgs e)
        {
            app.ChangePasswordDialog();
            showCalendar();
        }

        private void removePasswordToolStripMenuItem_Click(object sender, EventArgs e)
        {
            app.RemovePasswordDialog();
            showCalendar();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion
    }
}
