using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mitano.Model
    {
    /// <summary>
    /// an EventTime is the combination of Start Time and End Time.
    /// </summary>
    public class EventTime
        {
        /// <summary>
        /// Start and end are written as XML attributes. The alert properties below flatten a single
        /// alert into attributes as well.
        /// </summary>
        [XmlAttribute]
        public DateTime StartTime { get; set; }
        [XmlAttribute]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// The list is written as XML only for two or more alerts, as ShouldSerializeAlerts says;
        /// a single alert is written as the flat attributes below.
        /// </summary>
        public List<Alert> Alerts { get; set; }

        /// <summary>
        /// This returns the first reminder alert if there are more than one
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int AlertMinutes
            {
            // Reads only the first alert and gives -1 for an empty list. The empty setters discard
            // whatever XML supplies, so reading XML never restores an alert.
            get { return AlertCount == 0 ? -1 : Alerts[0].Minutes; }
            set { }
            }

        [XmlAttribute]
        [DefaultValue(0)]
        public int AlertHours
            {
            get { return AlertCount == 0 ? -1 : Alerts[0].Hours; }
            set { }
            }

        [DefaultValue(0)]
        [XmlAttribute]
        public int AlertDays
            {
            get { return AlertCount == 0 ? -1 : Alerts[0].Days; }
            set { }
            }

        [XmlAttribute]
        [DefaultValue(AlertMethod.None)] 
        public AlertMethod AlertMethod
            {
            get { return AlertCount == 0 ? AlertMethod.None : Alerts[0].Method; }
            set { }
            }

        /// <summary>
        /// This says how many Alerts are in the list
        /// </summary>
        [XmlIgnore]
        public int AlertCount
            {
            // Assumes Alerts is not null. Every constructor starts with an empty list.
            get { return Alerts.Count; }
            }

        /// <summary>
        /// Called by XmlSerializer by name: the list counts as worth writing only when it holds
        /// more than one alert.
        /// </summary>
        public bool ShouldSerializeAlerts()
            { return Alerts != null && Alerts.Count > 1; }

        /// <summary>
        /// The flat alert attributes are written only when there is exactly one alert. With none or
        /// several they are left out.
        /// </summary>
        public bool ShouldSerializeAlertMinutes()
            { return hasOneAlert(); }

        public bool ShouldSerializeAlertHours()
            { return hasOneAlert(); }

        public bool ShouldSerializeAlertDays()
            { return hasOneAlert(); }

        public bool ShouldSerializeAlertMethod()
            { return hasOneAlert(); }

        private bool hasOneAlert()
            {
            return Alerts != null && Alerts.Count == 1;
            }

        #region Construct
        /// <summary>
        /// Every constructor begins with an empty list, so AlertCount, Equals and ToString can read
        /// it straight away.
        /// </summary>
        public EventTime()
            {
            Alerts = new List<Alert>();
            }

        public EventTime(DateTime StartTime, DateTime EndTime)
            : this()
            {
            this.StartTime = StartTime;
            this.EndTime = EndTime;
            }

        /// <summary>
        /// Copies the two times only; the copy starts with no alerts.
        /// </summary>
        public EventTime(EventTime CopyFrom)
            : this()
            {
            StartTime = CopyFrom.StartTime;
            EndTime = CopyFrom.EndTime;
            }
        #endregion

        #region Equality
        /// <summary>
        /// simple equality is just using StartTime, EndTime
        /// </summary>
        public override bool Equals(object obj)
            {
            // Plain Equals ignores alerts, so two times with different reminders compare equal.
            return Equals(obj, false);
            }

        /// <summary>
        /// Deep equality is StartTime, EndTime and all Alerts.
        /// </summary>
        public bool Equals(object obj, bool Deep)
            {
            // A null or any other type gives false.
            if (!(obj is EventTime))
                return false;

            EventTime other = (EventTime)obj;
            if (other.StartTime != StartTime || other.EndTime != EndTime)
                return false;

            if (!Deep)
                return true;

            // Alerts are compared by position, so the same alerts in a different order are not
            // equal.
            if (other.Alerts.Count != Alerts.Count)
                return false;

            for (int i = 0; i < Alerts.Count; ++i)
                if (!Alerts[i].Equals(other.Alerts[i]))
                    return false;

            return true;
            }

        /// <summary>
        /// From the two times, which plain Equals compares, so equal times hash alike.
        /// </summary>
        public override int GetHashCode()
            {
            return StartTime.GetHashCode() ^ EndTime.GetHashCode();
            }
        #endregion

        public override string ToString()
            {
            // Gives the start, the end and the alert count, e.g. "start-end (2)".
            return string.Format("{0}-{1} ({2})", StartTime, EndTime, Alerts.Count);
            }

        /// <summary>
        /// Returns the first alert that matches the method and all three amounts, or null if none
        /// matches.
        /// </summary>
        public Alert FindAlert(AlertMethod Method, int AlertMinutes, int AlertHours, int AlertDays)
            {
            foreach (Alert al in Alerts)
                if (al.Method == Method
                    && al.Minutes == AlertMinutes
                    && al.Hours == AlertHours
                    && al.Days == AlertDays)
                    return al;

            return null;
            }
        }
    }
