/*
 * Holds the counters and error texts of one synchronisation run, stored as XML attributes, and
 * turns them into a one-line status summary. Start marks the run as in progress and resets its
 * counters, error texts and messages under a lock. Stop clears the in-progress flag, and Message
 * reads the fields to build the summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Mitano.Model
{
    public class UpdateStats
    {
        [XmlAttribute]
        public DateTime LastSync { get; set; }

        /// <summary>
        /// Only Start and Stop take this lock.
        /// </summary>
        object lockObject = new object();

        /// <summary>
        /// Not serialized, so an instance loaded from XML never reads as in progress.
        /// </summary>
        [XmlIgnore]
        public Boolean IsInProgress { get; set; }
        [XmlAttribute]
        [DefaultValue(false)]
        public Boolean IsSkipped { get; set; }
        /// <summary>
        /// With DefaultValue, XmlSerializer leaves these attributes out while they hold their
        /// default, for example Updated at 0 or an empty error text.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int Updated { get; set; }
        [XmlAttribute]
        [DefaultValue(0)]
        public int Inserted { get; set; }
        [DefaultValue(0)]
        [XmlAttribute]
        public int Deleted { get; set; }
        [DefaultValue(0)]
        [XmlAttribute]
        public int Errors { get; set; }
        [DefaultValue("")]
        [XmlAttribute]
        public string Cal1ConnectError { get; set; }
        [DefaultValue("")]
        [XmlAttribute]
        public string Cal2ConnectError { get; set; }
        [DefaultValue("")]
        [XmlAttribute]
        public string SyncError { get; set; }
        public List<string> Messages { get; set; }
        
        public UpdateStats()
        {
            Messages = new List<string>();
        }

        /// <summary>
        /// LastSync and IsSkipped are not reset, so the previous sync time survives into a new run.
        /// </summary>
        public void Start()
        {
            lock (lockObject)
            {
                IsInProgress = true;
                Updated = 0;
                Inserted = 0;
                Deleted = 0;
                Errors = 0;
                Cal1ConnectError = "";
                Cal2ConnectError = "";
                SyncError = "";
                Messages.Clear();
            }
        }

        public void Stop()
        {
            lock (lockObject)
            {
                IsInProgress = false;
            }
        }

        /// <summary>
        /// Messages is written to XML only when it holds at least one entry.
        /// </summary>
        public bool ShouldSerializeMessages()
        {
            return (Messages != null && Messages.Count > 0);
        }

        public override string ToString()
        {
            return Message;
        }

        /// <summary>
        /// While a run is going this returns "In Progress"; before any run has recorded a sync or an
        /// error it returns an empty string.
        /// </summary>
        public string Message
        {
            get
            {
                if (IsInProgress)
                    return "In Progress";
                if (LastSync == DateTime.MinValue && String.IsNullOrEmpty(Cal1ConnectError)
                    && String.IsNullOrEmpty(Cal2ConnectError) && String.IsNullOrEmpty(SyncError))
                    return "";

                List<string> result = new List<string>();
                string text;
                text = "(Succeeded) ";
                // Any connect error, sync error or nonzero Errors count marks the run as failed;
                // insert, update and delete counts never do.
                if (!String.IsNullOrEmpty(Cal1ConnectError) || !String.IsNullOrEmpty(Cal2ConnectError) || !String.IsNullOrEmpty(SyncError) || Errors != 0)
                    text = "(Failed) ";

                if (!String.IsNullOrEmpty(Cal1ConnectError))
                    result.Add(Cal1ConnectError);
                if (!String.IsNullOrEmpty(Cal2ConnectError))
                    result.Add(Cal2ConnectError);
                if (!String.IsNullOrEmpty(SyncError))
                    result.Add(SyncError);
                if (Inserted > 0)
                    result.Add(String.Format("{0} items added", Inserted));
                if (Updated > 0)
                    result.Add(String.Format("{0} items updated", Updated));
                if (Deleted > 0)
                    result.Add(String.Format("{0} items deleted", Deleted));
                if (Errors > 0)
                    result.Add(String.Format("{0} errors", Errors));
                // Example, with LastSync set: Inserted 2, Updated 0, Deleted 1, Errors 0 gives
                // "(Succeeded) 2 items added, 1 items deleted". When all four counts are zero, "No
                // changes required" is appended after any error texts.
                if ((Inserted + Updated + Deleted + Errors) == 0)
                    result.Add("No changes required");
                    
                return text + String.Join(", ", result.ToArray());
            }
        }
    }
}
