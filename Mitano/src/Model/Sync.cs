using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Threading;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections;
using Mitano.Common;

namespace Mitano.Model
{
    /// <summary>
    /// One synchronization job, including direction, calendar information etc.
    /// </summary>
    public class Sync : AppBase
    {
        /// <summary>
        /// Runs the sync
        /// </summary>
        private BackgroundWorker worker;

        /// <summary>
        /// Used to alert user about calendar items
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Time of next alert
        /// </summary>
        [XmlAttribute]
        public DateTime NextAlert;

        /// <summary>
        /// Statistics of the current/last sync
        /// </summary>
        public UpdateStats Stats;

        /// <summary>
        /// Fires when its time for one or more calendar items to alert
        /// </summary>
        public event SyncAlertEventHandler SyncAlert;

        /// <summary>
        /// Fires when the calendar changes in either calendar 1 or 2
        /// </summary>
        public event EventHandler CalendarClassChanged;

        /// <summary>
        /// Exception raised during sync, null if no exception
        /// </summary>
        private Exception syncEx;

        /// <summary>
        /// User defined name for this synchronization, which allows a user to 
        /// identify the job within a list. For example "Work -> Google"
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Not saved to XML. Completed runs are inserted at index 0, so the list is newest first.
        /// </summary>
        private List<SyncHistory> history;

        /// <summary>
        /// History of this sync
        /// </summary>
        [XmlIgnore]
        public List<SyncHistory> History { get { return history; } }

        /// <summary>
        /// One of the two calendars to be synchronized.
        /// Use the Direction property to indicate the direction of synchronization.
        /// </summary>
        [XmlIgnore]
        public CalendarBase Cal1 
        {
            get
            {
                if (cal1 == null)
                {
                    // Both this lazy default and the setter pass through log.Wrap, so cal1 holds
                    // what Wrap returns, not the object handed in.
                    cal1 = (CalendarBase) log.Wrap(new CalendarDummy());
                }
                return cal1;
            }

            set
            {
                cal1 = (CalendarBase) log.Wrap(value);
            }
        }

        /// <summary>
        /// One of the two calendars to be synchronized.
        /// Use the Direction property to indicate the direction of synchronization.
        /// </summary>
        [XmlIgnore]
        public CalendarBase Cal2
        {
            get
            {
                if (cal2 == null)
                {
                    // The default is a Google calendar, matching the Google default that Cal2Type
                    // reports.
                    cal2 = (CalendarBase)log.Wrap(new CalendarGoogle());
                }
                return cal2;
            }

            set
            {
                cal2 = (CalendarBase)log.Wrap(value);
            }
        }

        /// <summary>
        /// The calendars as saved: the calendar itself, not the logging proxy around it, which the
        /// serializer cannot read under Mono.
        /// </summary>
        [XmlElement("Cal1")]
        [Browsable(false)]
        public CalendarBase Cal1Saved { get { return unwrap(Cal1); } set { Cal1 = value; } }

        [XmlElement("Cal2")]
        [Browsable(false)]
        public CalendarBase Cal2Saved { get { return unwrap(Cal2); } set { Cal2 = value; } }

        private static CalendarBase unwrap(CalendarBase cal)
        {
            if (!System.Runtime.Remoting.RemotingServices.IsTransparentProxy(cal))
                return cal;
            return (CalendarBase)((InterceptionProxy)System.Runtime.Remoting.RemotingServices.GetRealProxy(cal)).instance;
        }

        /// <summary>
        /// Used to hold the calendar reference
        /// </summary>
        private CalendarBase cal1;

        /// <summary>
        /// Used to hold the calendar reference
        /// </summary>
        private CalendarBase cal2;

        /// <summary>
        /// True if this object is locked
        /// </summary>
        private bool isLocked;

        /// <summary>
        /// The direction of the sync
        /// </summary>
        [XmlAttribute]
        public SyncDirection Direction { get; set; }

        /// <summary>
        /// The direction of the sync in string format
        /// </summary>
        [XmlIgnore]
        public string DirectionText
        {
            get
            {
                return StringEnum.GetStringValue(Direction);
            }
        }

        /// <summary>
        /// For the UI to bind to 
        /// </summary>
        [XmlIgnore]
        public DictionaryEntry DirectionDE
        {
            get
            {
                return new DictionaryEntry(Direction, StringEnum.GetStringValue(Direction));
            }
            set
            {
                // Key must box a SyncDirection or its underlying integer; any other type throws
                // InvalidCastException.
                Direction = (SyncDirection) value.Key;
            }
        }

        /// <summary>
        /// True if sync is enabled
        /// </summary>
        [XmlAttribute]
        public bool Enabled { get; set; }

        /// <summary>
        /// User Id to execute under, usually the WindowsIdentity.
        /// Once in the user is saved in Options, this job will run under that user
        /// </summary>
        [XmlAttribute]
        public string UserId { get; set; }

        /// <summary>
        /// True to only run for the user in UserId
        /// </summary>
        [XmlAttribute]
        public bool OnlyForUserId { get; set; }

        /// <summary>
        /// When the last sync was performed
        /// </summary>
        [XmlIgnore]
        public DateTime LastSync
        {
            get
            {
                // LastSync, LastSyncMsg and SyncInProgress all read Stats, a public field that
                // must stay non-null.
                return Stats.LastSync;
            }
        }

        /// <summary>
        /// The line from the last sync for display on the UI
        /// </summary>
        [XmlIgnore]
        public string LastSyncMsg
        {
            get
            {
                return Stats.Message;
            }
        }

        /// <summary>
        /// The number of minutes before an event to alert (see AlertMethod)
        /// </summary>
        [XmlAttribute]
        public int AlertMinutes1 { get; set; }

        /// <summary>
        /// How to alert the event in Calendar 2
        /// </summary>
        [XmlAttribute]
        public AlertMethod AlertMethod1 { get; set; }

        /// <summary>
        /// The number of minutes before an event to alert (see AlertMethod)
        /// </summary>
        [XmlAttribute]
        public int AlertMinutes2 { get; set; }

        /// <summary>
        /// How to alert the event in Calendar 2
        /// </summary>
        [XmlAttribute]
        public AlertMethod AlertMethod2 { get; set; }

        /// <summary>
        /// True to only alert if the event exists in the perspective calendar
        /// </summary>
        [XmlAttribute]
        public bool AlertOnlyIfExisting { get; set; }

        /// <summary>
        /// True to remove calendar(1) alerts
        /// </summary>
        [XmlAttribute]
        public bool AlertRemoveCalendar1 { get; set; }

        /// <summary>
        /// True to synchronize the calendar(1) alerts
        /// </summary>
        [XmlAttribute]
        public bool AlertSyncCalendar1 { get; set; }

        /// <summary>
        /// True to add the calendar(2) alerts
        /// </summary>
        [XmlAttribute]
        public bool AlertAddCalendar2 { get; set; }

        /// <summary>
        /// True to show the form that notifies entries that are approaching
        /// </summary>
        [XmlAttribute]
        public bool ShowNotifyWindow { get; set; }

        /// <summary>
        /// True to synchronize invitees (useful for Domino)
        /// </summary>
        [XmlAttribute]
        public bool SyncInvitees { get; set; }

        /// <summary>
        /// Duration passed along with an alert to the notify window
        /// </summary>
        [DefaultValue(3)]
        [XmlAttribute]
        public int NotifyWindowDuration { get; set; }

        /// <summary>
        /// Number of minutes before an Appointment to be notified
        /// (so you actually get notified before the appt)
        /// </summary>
        [XmlAttribute]
        [DefaultValue(5)]
        public int NotifyWindowMinutes { get; set; }

        /// <summary>
        /// True if sync is in progress
        /// </summary>
        [XmlIgnore]
        public bool SyncInProgress
        {
            get
            {
                return Stats.IsInProgress;
            }
        }

        /// <summary>
        /// Last sync time as text
        /// </summary>
        [XmlIgnore]
        public string LastSyncText
        {
            get
            {
                return Useful.DateToShortString(LastSync, ShortDateFormat.Relative, "Never", "Never");
            }
        }

        /// <summary>
        /// Number of days sync backward from the current date/time
        /// </summary>
        [XmlAttribute]
        [DefaultValue(1)]
        public int SyncBack { get; set; }

        /// <summary>
        /// Number of days sync forward from the current date/time
        /// </summary>
        [XmlAttribute]
        [DefaultValue(2)]
        public int SyncForward { get; set; }

        /// <summary>
        /// Guards only isLocked. Holding the lock does not stop a worker that is already running.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Construct a new sync configuration object
        /// </summary>
        public Sync()
        {
            // Assigned through the properties, so even the defaults are wrapped by log.
            Cal1 = new CalendarDummy();
            Cal2 = new CalendarGoogle();

            Stats = new UpdateStats();

            // Start compares this with the identity running the job when OnlyForUserId is set.
            UserId = WindowsIdentity.GetCurrent().Name;
            Enabled = true;
            OnlyForUserId = true;
            Name = "New Sync";

            AlertMinutes1 = 5;
            AlertMethod1 = AlertMethod.Alert;

            AlertMinutes2 = 0;
            AlertMethod2 = AlertMethod.None;

            AlertOnlyIfExisting = true;
            AlertRemoveCalendar1 = false;
            AlertSyncCalendar1 = true;

            // These must equal the [DefaultValue] attributes. XmlSerializer omits values equal to
            // the default, and on load the constructor value is what remains.
            NotifyWindowDuration = 3;
            NotifyWindowMinutes = 5;

            SyncInvitees = true;

            SyncBack = 1;
            SyncForward = 2;
            Direction = SyncDirection.LeftToRight;

            history = new List<SyncHistory>();
        }

        /// <summary>
        ///   UI to show the name
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Get entries from both calendars
        /// </summary>
        public void GetEntries(bool Force)
        {
            ItemOptions options = getOptions();
            // Without Force, each calendar fetches only once. Defaults of 1 and 2 cover one day
            // back to two days ahead.
            if (Force || !Cal1.GotEntries) { Cal1.GetEntries(options, SyncBack, SyncForward); }
            if (Force || !Cal2.GotEntries) { Cal2.GetEntries(options, SyncBack, SyncForward); }
        }

        /// <summary>
        /// Release entries from both calendars
        /// </summary>
        public void ReleaseEntries(bool Force)
        {
            // Only calendars that hold entries are disconnected, unless Force is set.
            if (Force || Cal1.GotEntries) { Cal1.Disconnect(Force); }
            if (Force || Cal2.GotEntries) { Cal2.Disconnect(Force); }

        }

        /// <summary>
        /// Try to lock this object, returns true if successfull
        /// </summary>
        public bool Lock()
        {
            lock (lockObject)
            {
                // A second caller gets false while the lock is held. Unlock clears it whoever
                // calls.
                if (isLocked) { return false; }
                isLocked = true;
            }
            return isLocked;
        }

        /// <summary>
        /// Unlock the current object
        /// </summary>
        public bool Unlock()
        {
            lock (lockObject)
            {
                isLocked = false;
            }
            return !isLocked;
        }

        /// <summary>
        /// True if currently locked
        /// </summary>
        public bool IsLocked
        {
            get
            {
                bool result;
                lock (lockObject)
                {
                    result = isLocked;
                }
                return result;
            }
        }


        /// <summary>
        /// Save this entry and it's children as XML into a file
        /// </summary>
        public virtual void Save(string Filename)
        {
            XmlSerializer xsw;

            // The XML is built in sb first, so a failure while building leaves the file as it
            // was. The text is written in one call at the end.
            StringBuilder sb = new StringBuilder();

            using (XmlWriter writer = new XmlWriterLazy(sb))
            {
                //Write the header
                writer.WriteStartElement("CalendarSync");
                // Written with the current culture's date format.
                writer.WriteAttributeString("NextAlert", NextAlert.ToString());

                //Write exception if any
                if (syncEx != null)
                {
                    // The exception from the last sync, if any, precedes the serialized job
                    // inside the root.
                    ExceptionHandler.WriteXml(writer, syncEx, "", "");
                }

                //Serialize our object
                xsw = new XmlSerializer(GetType());
                // The Sync element nests inside CalendarSync. XmlIgnore members such as
                // History and the calendar types are left out.
                xsw.Serialize(writer, this);

                //Write the entries
                writer.WriteRaw("\n\n");
                writer.WriteStartElement("Cal1.Entries");
                Cal1.SerializeEntries(writer);
                writer.WriteEndElement();

                //Write the entries 2
                writer.WriteRaw("\n\n");
                writer.WriteStartElement("Cal2.Entries");
                Cal2.SerializeEntries(writer);
                writer.WriteEndElement();                 
                // Closes the CalendarSync root opened above.
                writer.WriteEndElement();
                writer.Close();
            }
            // sb is complete only after the writer is closed above.
            File.WriteAllText(Filename, sb.ToString());
        }

        /// <summary>
        /// True if the object is valid
        /// </summary>
        [XmlIgnore]
        public bool IsValid
        {
            get
            {
                if (Cal1 == null || Cal2 == null) { return false; }

                return Cal1.IsValid && Cal2.IsValid;
            }
        }

        public override AppBase CopyTo(AppBase Destination)
        {
            // Only these job settings are copied, so a BeginEdit snapshot restores just these.
            // When Destination is null, the new Sync gets its other values from its constructor.
            Sync dest = (Sync)base.CopyTo(Destination);
            dest.Name = Name;
            dest.Direction = Direction;
            dest.Enabled = Enabled;
            dest.UserId = UserId;
            dest.OnlyForUserId = OnlyForUserId;
            dest.SyncInvitees = SyncInvitees;
            dest.SyncBack = SyncBack;
            dest.SyncForward = SyncForward;
            return dest;
        }

        /// <summary>
        /// Save worker has completed
        /// </summary>
        private void worker_SaveCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The order is stats first, then rescheduling notices from the saved entries, then
            // disconnecting.
            updateStats();

            getNextEvents();

            cal1.Disconnect(false);
            cal2.Disconnect(false);

            log.WriteFormat(LogLevel.Information, "{0}", Stats.ToString());
        }

        private void worker_SaveWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; each calendar writes its changes and adds to Stats.
            cal1.Save(Stats);
            cal2.Save(Stats);
        }

        /// <summary>
        /// Save this object and children (full synch of entries) disconnecting them after
        /// </summary>
        public void Save()
        {
            // Uses the same in-progress flag that Start checks, so a save and a sync of this job
            // cannot overlap.
            if (Stats.IsInProgress) { return; }
            Stats.Start();

            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_SaveWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_SaveCompleted);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Start a sync operation
        /// </summary>
        public void Start()
        {
            // A locked job returns silently: nothing is logged and Stats is untouched.
            if (IsLocked) { return; }

            if (Stats.IsInProgress)
            {
                log.WriteFormat(LogLevel.Information, "Skipping '{0}' -  already in progress", Name);
                return;
            }
            // Stats starts before the checks so a skipped run still records Stop and IsSkipped.
            // Skipped runs add no history entry.
            Stats.Start();

            // String == is an ordinal, case-sensitive comparison of the stored name with the
            // current Windows identity.
            if (!IsValid || !Enabled || (OnlyForUserId && UserId != WindowsIdentity.GetCurrent().Name))
            {
                log.WriteFormat(LogLevel.Information,
                    "Skipping '{0}' -  IsValid={1}, Enabled={2}, OnlyForUserId={3}, OnlyFor={4}, User={5}",
                    Name, IsValid, Enabled, OnlyForUserId, UserId, WindowsIdentity.GetCurrent().Name);

                Stats.Stop();
                Stats.IsSkipped = true;
                return;
            }

            log.WriteFormat(LogLevel.Information, "Starting '{0}'", Name);

            // A new worker is made each run. The field keeps the latest one, which worker_SyncWork
            // polls for CancellationPending.
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_SyncWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_SyncCompleted);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Sync worker has completed
        /// </summary>
        private void worker_SyncCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An error thrown while fetching entries ends the run outside its try; it is the run's error.
            if (e.Error != null) { syncEx = e.Error; }
            // The history entry below takes its message from Stats after this update.
            updateStats();

            //log history
            history.Insert(0, new SyncHistory(DateTime.Now, Stats.Message));

            //get next event
            getNextEvents();

            log.WriteFormat(LogLevel.Information, "Completed: {1}", Name, Stats.ToString());
        }

        /// <summary>
        /// Update our stats 
        /// </summary>
        private void updateStats()
        {
            Stats.Stop();
            // LastSync advances only when both connections and the sync ended without exception.
            // The error texts are reset to empty when there is none.
            if (cal1.ConnectException == null && cal2.ConnectException == null && syncEx == null)
            {
                Stats.LastSync = DateTime.Now;
            }
            Stats.Cal1ConnectError = cal1.ConnectException == null ? "" : cal1.ConnectException.Message;
            Stats.Cal2ConnectError = cal2.ConnectException == null ? "" : cal2.ConnectException.Message;
            Stats.SyncError = syncEx == null ? "" : syncEx.Message;
        }

        /// <summary>
        /// Executes a job async to sync the two calendars
        /// </summary>
        private void worker_SyncWork(object sender, DoWorkEventArgs e)
        {
            log.Write();

            //Get entries
            ItemOptions options = getOptions();
            Cal1.GetEntries(options, SyncBack, SyncForward);
            // A cancelled run skips syncing, but RunWorkerCompleted still fires and updates stats
            // and history.
            if (worker.CancellationPending) { e.Cancel = true; return; }
            Cal2.GetEntries(options, SyncBack, SyncForward);
            if (worker.CancellationPending) { e.Cancel = true; return; }

            try
            {
                // Cleared only after both fetches. An exception from GetEntries ends DoWork before
                // this line; worker_SyncCompleted keeps it as the run's error.
                syncEx = null;
                log.Write(LogLevel.Trace, "RightToLeft");
                // Direction is read as bit flags: 2 runs right to left, 1 runs left to right, and
                // 3 runs both. Cal2 is applied to Cal1 first, then Cal1 is pushed to Cal2 with
                // alert handling.
                if (((int)Direction & (int)SyncDirection.RightToLeft) > 0)
                {
                    syncItems(Stats, Cal2, Cal1, false);
                }

               log.Write(LogLevel.Trace, "LeftToRight");
                if (((int)Direction & (int)SyncDirection.LeftToRight) > 0)
                {
                    syncItems(Stats, Cal1, Cal2, true);
                }
            }
            catch (Exception ex) 
            {
                log.Write(LogLevel.Error, ex);
                // An exception escaping syncItems, such as one from Save in its finally block,
                // also skips the left-to-right pass.
                syncEx = ex;
            }

            log.Write();

            // The result is the same Stats instance the job holds.
            e.Result = Stats;
        }

        /// <summary>
        /// Sync the items from one to another
        /// </summary>
        private void syncItems(UpdateStats stats, CalendarBase cal1, CalendarBase cal2, bool HandleAlerts)
        {
            //synchronize entries in the two collections
            log.WriteFormat(LogLevel.Information, "Before Cal 1 = {0}, Cal 2 = {1}", cal1.Entries.Count, cal2.Entries.Count);
            // Here cal1 and cal2 are the parameters (source and target), which hide the fields. In
            // the right-to-left pass they are Cal2 and Cal1.
            try
            {
                // A failure on one item is logged and stored in syncEx, and the loop goes on. Only
                // the last failure is kept.
                foreach (CalendarItem item in cal1.Entries)
                {
                    try
                    {
                        log.WriteFormat(LogLevel.Information, "Processing {0}", item);

                        //find a match
                        CalendarItem update = cal2.Find(item.Id);
                        bool found = (update != null);

                        //add invitee for edit once in CalendarOutlook
                        Invitee inv1 = item.AddInvitee(cal2.Account, true, false, InviteeStatus.Invited, false);

                        //Also add it to remote entry so it does not thrash back and forth
                        if (update != null)
                        {
                            //Add the new one
                            update.AddInvitee(inv1);
                        }

                        // An empty Id marks an item never synced; addItem gives it one.
                        // Repetitions are copied only when the source calendar's SyncRepetitions
                        // is set.
                        if (item.Id == Guid.Empty)
                        {
                            //add the new item
                            if (item.IsRepetition && !cal1.SyncRepetitions)
                            { log.WriteFormat(LogLevel.Information, "Skipping, repetition"); }
                            else
                            {
                                log.WriteFormat(LogLevel.Information, "Adding"); 
                                addItem(item, cal2);
                            }
                        }
                        else if (!item.IsOwner)
                        {
                            //not owner, skip
                            log.WriteFormat(LogLevel.Information, "Skipping, not owner");
                        }
                        else if (!found)
                        {
                            //they may have deleted it, just skip, it should
                            //get put into cal1 on next round
                            log.WriteFormat(LogLevel.Information, "Skipping, not found");
                        }
                        else if (item.IsRepetition && !cal1.SyncRepetitions)
                        {
                            //don't add instances
                            log.WriteFormat(LogLevel.Information, "Skipping, repetition");
                        }
                        else
                        {
                            //update the item, may not be changed because of hasing
                            updateItem(item, update, HandleAlerts);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Write(LogLevel.Error, "(Will be rethrown)", ex);

                        syncEx = ex;
                    }
                }
            }
            finally
            {
                log.WriteFormat(LogLevel.Information, "After  Cal 1 = {0}, Cal 2 = {1}", cal1.Entries.Count, cal2.Entries.Count);

                //save which have a state of IsModified
                cal1.Save(Stats);
                // Saving runs in finally, so changes made before a failure are still written.
                cal2.Save(Stats);
            }
        }

        /// <summary>
        /// Add an item to this calendar
        /// </summary>
        private void addItem(CalendarItem item, CalendarBase cal2)
        {
            //Give the entry some Id
            item.Id = Guid.NewGuid();

            //Add the item
            CalendarItem update = cal2.AddFromItem(item);

            item.Owner(true);

            // New items get alerts in both passes, because addItem does not take HandleAlerts.
            handleAlerts(item, update);
        }

        /// <summary>
        /// Update an entry (left to right) and handle any alerts
        /// </summary>
        private void updateItem(CalendarItem item, CalendarItem update, bool shouldHandleAlerts)
        {
            // Copies only when something differs under Everything.All. An equal item is left
            // untouched.
            if (!item.Equals(update, Everything.All))
            {
                log.Write(LogLevel.Information, "Updating in Cal2");
                item.CopyTo(update, true);
            }

            if (shouldHandleAlerts)
            {
                //we only signal dirty in this case because 
                //we only handle alerts on our side, not theirs
                if (handleAlerts(item, update))
                {
                    // Marks the target so Save writes changes that touched only alerts.
                    update.Dirty(true);
                }
            }
        }

        /// <summary>
        /// Handle alerts between the item and update
        /// </summary>
        private bool handleAlerts(CalendarItem item, CalendarItem update)
        {
            // Each enabled step runs whatever the others return. The order matters: the source
            // alerts are copied before AlertRemoveCalendar1 clears them.
            bool isDirty = false;

            //Update alerts if asked
            if (AlertSyncCalendar1 && alertsSyncCalendar1(item, update))
            {
                isDirty = true;
            }

            //add to the item
            if (AlertAddCalendar2 && alertsAddCalendar2(item, update))
            {
                isDirty = true;
            }

            //remove from the item
            if (AlertRemoveCalendar1 && alertsRemoveCalendar1(item, update))
            {
                isDirty = true;
            }

            return isDirty;
        }

        /// <summary>
        /// Synchronize alerts between the two calendars
        /// </summary>
        private bool alertsSyncCalendar1(CalendarItem item, CalendarItem update)
        {
            bool isDirty = false;

            // This only adds. Alerts already on the target are kept. A match needs the same
            // method, minutes, hours and days, on an event time paired by findTime.
            foreach (EventTime time in item.EventTimes)
            {
                EventTime timeUpdate = findTime(update, time);
                if (timeUpdate != null)
                {
                    //Manually synchronize, keeping any unmanaged alerts
                    foreach (Alert alert in time.Alerts)
                    {
                        if (timeUpdate.FindAlert(alert.Method,
                            alert.Minutes, alert.Hours, alert.Days) == null)
                        {
                            isDirty = true;
                            log.WriteFormat(LogLevel.Information,
                                "Adding Cal2 {1} on {0} - {2}d{3}h{4}m",
                                time.StartTime.ToString(), alert.Method, alert.Days, alert.Hours, alert.Minutes);
                            timeUpdate.Alerts.Add(new Alert(alert.Minutes, alert.Hours, alert.Days, alert.Method));
                        }
                    }
                }
            }
            return isDirty;
        }

        /// <summary>
        /// Remove all alerts for calendar 1
        /// </summary>
        private bool alertsRemoveCalendar1(CalendarItem item, CalendarItem update)
        {
            bool isDirty = false;
            //Try to clear alerts from original (saves on sync times)
            foreach (EventTime time in item.EventTimes)
            {
                if (time.Alerts.Count > 0)
                {
                    isDirty = true;
                    log.Write(LogLevel.Information, "Clearing Cal1 alerts");
                    // The source alerts were already copied to the target by the sync step, when
                    // it is enabled.
                    time.Alerts.Clear();
                }
            }
            return isDirty;
        }

        /// <summary>
        /// Add a calendar one alert
        /// </summary>
        private bool alertsAddCalendar2(CalendarItem item, CalendarItem update)
        {
            bool isDirty = false;
            // Nothing can be added when neither method is set.
            if (AlertMethod1 == AlertMethod.None && AlertMethod2 == AlertMethod.None)
            {
                return false;
            }

            foreach (EventTime time in update.EventTimes)
            {
                // With AlertOnlyIfExisting set, only target times also found in the source item
                // get alerts. With the defaults, each such time lacking a 5-minute Alert gains
                // one.
                if (!AlertOnlyIfExisting || findTime(item, time) != null)
                {
                    if (AlertMethod1 != AlertMethod.None &&
                        time.FindAlert(AlertMethod1, AlertMinutes1, 0, 0) == null)
                    {
                        isDirty = true;
                        log.WriteFormat(LogLevel.Information,
                            "Adding Cal2 {1} on {0} - {2}m",
                            time.StartTime.ToString(), AlertMethod1, AlertMinutes1);
                        time.Alerts.Add(new Alert(AlertMinutes1, 0, 0, AlertMethod1));
                    }

                    if (AlertMethod2 != AlertMethod.None &&
                        time.FindAlert(AlertMethod2, AlertMinutes2, 0, 0) == null)
                    {
                        isDirty = true;
                        log.WriteFormat(LogLevel.Information,
                            "Adding Cal2 {1} on {0} - {2}m",
                            time.StartTime.ToString(), AlertMethod2, AlertMinutes2);
                        time.Alerts.Add(new Alert(AlertMinutes2, 0, 0, AlertMethod2));
                    }
                }
            }
            return isDirty;
        }

        /// <summary>
        /// Find an event time similar to the one given
        /// </summary>
        private EventTime findTime(CalendarItem item, EventTime time)
        {
            foreach (EventTime eventTime in item.EventTimes)
            {
                // The first time equal to the given one wins.
                if (time.Equals(eventTime))
                {
                    return eventTime;
                }
            }
            return null;
        }

        /// <summary>
        /// Go through all entries in our calendar, and find the one coming up next
        /// </summary>
        private void getNextEvents()
        {
            //cancel current
            if (timer != null) { timer.Dispose(); }

            // Returns before NextAlert is reset, so it keeps its last value while notices are off.
            if (!ShowNotifyWindow) { return; }

            List<CalendarItem> alerts = new List<CalendarItem>();
            NextAlert = DateTime.MaxValue;
            // With no entries, NextAlert stays at DateTime.MaxValue and no timer is set.
            if (Cal2.Entries.Count == 0) { return; }

            // Only starts later than now plus the window qualify. With a 5-minute window at 10:00,
            // a 10:04 start gets no notice and a 10:30 start sets NextAlert to 10:25.
            DateTime now = DateTime.Now.AddMinutes(NotifyWindowMinutes);
            foreach (CalendarItem item in Cal2.Entries)
            {
                foreach (EventTime time in item.EventTimes)
                {
                    if (time.StartTime.Ticks > now.Ticks)
                    {
                        if (time.StartTime.AddMinutes(-NotifyWindowMinutes).Ticks <= NextAlert.Ticks)
                        {
                            //clear for faster array
                            if (time.StartTime.AddMinutes(-NotifyWindowMinutes).Ticks < NextAlert.Ticks) { alerts.Clear(); }

                            //not yet
                            alerts.Add(item);
                            NextAlert = time.StartTime.AddMinutes(-NotifyWindowMinutes);
                        }
                    }
                }
            }

            //nothing upcoming
            if (alerts.Count == 0) { return; }

            //set next timer event
            TimeSpan timeLeft = NextAlert.Subtract(System.DateTime.Now);
            // This is System.Threading.Timer. It fires once, one second after NextAlert, on a pool
            // thread, so SyncAlert handlers must marshal to the UI themselves. A NextAlert further
            // off than the timer can wait is looked at again when it fires.
            timer = new Timer(new TimerCallback(OnTimerCallBack), alerts, (int)Math.Min(timeLeft.TotalMilliseconds + 1000, int.MaxValue), 0);
        }

        public void OnTimerCallBack(Object state)
        {
            if (SyncAlert != null && DateTime.Now >= NextAlert)
            {
                // state is the item list captured when this timer was set, not the current
                // entries.
                SyncAlert(this, new SyncAlertEventArgs((List<CalendarItem>)state, NotifyWindowDuration));
            }
            // Reschedules from the current Cal2 entries after the handlers return.
            getNextEvents();
        }

        /// <summary>
        /// Returns the options for CalendarItems
        /// </summary>
        private ItemOptions getOptions()
        {
            // SyncInvitees is the only setting carried into the fetch options.
            return new ItemOptions(SyncInvitees);
        }

        /// <summary>
        /// Type of calendar for the UI to bind to
        /// </summary>
        [XmlIgnore]
        public DictionaryEntry Cal1TypeDE
        {
            get
            {
                return new DictionaryEntry(Cal1Type, StringEnum.GetStringValue(Cal1Type));
            }
            set
            {
                Cal1Type = (CalendarType) value.Key;
            }
        }

        [XmlIgnore]
        public CalendarType Cal1Type
        {
            get { return getCalendarType(Cal1, CalendarType.Undefined); }

            set
            {
                // A new calendar is built only when the type changes. CalendarClassChanged fires
                // on every assignment, even an unchanged one.
                Cal1 = getNewCalendarType(Cal1, value);

                //mark dirty
                if (CalendarClassChanged != null)
                {
                    CalendarClassChanged(this, new EventArgs());
                }
            }
        }

        [XmlIgnore]
        public CalendarType Cal2Type
        {
            get { return getCalendarType(Cal2, CalendarType.Google); }
            set
            {
                Cal2 = getNewCalendarType(Cal2, value);

                //mark dirty
                if (CalendarClassChanged != null)
                {
                    CalendarClassChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Type of calendar for the UI to bind to
        /// </summary>
        [XmlIgnore]
        public DictionaryEntry Cal2TypeDE
        {
            get
            {
                return new DictionaryEntry(Cal2Type, StringEnum.GetStringValue(Cal2Type));
            }
            set
            {
                Cal2Type = (CalendarType) value.Key;
            }
        }

        /// <summary>
        /// Get the type of an incoming calendar, returning the default if null
        /// </summary>
        private CalendarType getCalendarType(CalendarBase cal,
            CalendarType defaultType)
        {
            if (cal != null)
            {
                return cal.CalendarType;
            }
            else
            {
                return defaultType;
            }
        }

        /// <summary>
        /// Get a new calendar of a given type
        /// </summary>
        private CalendarBase getNewCalendarType(CalendarBase cal,
            CalendarType type)
        {
            //already done
            if (cal != null && cal.CalendarType == type) { return cal; } 

            // The old calendar's settings are copied in first, then SetDefaults applies the new
            // type's defaults on top.
            CalendarBase result = CalendarFactory.Create(type);
            cal.CopyTo(result);
            result.SetDefaults();
            return result;
        }

        /// <summary>
        /// Private for log
        /// </summary>
        static Loggers log = LogManager.GetLoggers();
    }
}
