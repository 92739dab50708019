/*
 * Keeps VTIMEZONE definitions in a static table keyed by upper-cased TZID and converts times of
 * those zones to UTC. Parse creates or updates the entry for each TZID it reads, and the STANDARD
 * and DAYLIGHT markers pick which period takes the offset and rule tokens that follow. Adjust
 * looks the zone up by name, so any instance can convert times for any zone parsed so far.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mitano.Common;

namespace Mitano.Model
{
    public class TimeZoneRFC2445
    {
        /// <summary>
        /// Created lazily by Parse or the constructor and shared by all instances. A second Parse
        /// of the same TZID updates the existing entry in place.
        /// </summary>
        internal static Dictionary<string, TimeZoneRFC2445> timezones;

        public string Name { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public TimeZonePeriod standard { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public TimeZonePeriod daylight { get; set; }


        public static TimeZoneRFC2445 Parse(string Value)
        {
            if (timezones == null)
                timezones = new Dictionary<string, TimeZoneRFC2445>();

            // Uses the same tokenizing as RecurInfoRFC2445, so keys are upper-case and match the
            // upper-cased zone names found in recurrence text.
            string[] tokens = Value.ToUpper().Split(new char[] { ':', ';', '=', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            TimeZoneRFC2445 tz = null;
            TimeZonePeriod tzp = null;
            while (i < tokens.Length)
            {

                string token = tokens[i];
                switch (token)
                {
                    case "TZID":
                        i++;
                        string tzid = tokens[i];
                        if (!timezones.ContainsKey(tzid))
                            timezones.Add(tzid, new TimeZoneRFC2445());

                        tz = timezones[tzid];
                        tz.Name = tzid;
                        break;
                    // These markers need a TZID before them. The "END:STANDARD" line yields
                    // STANDARD again, which only selects the same period once more.
                    case "STANDARD":
                        tzp = tz.standard;
                        break;
                    case "DAYLIGHT":
                        tzp = tz.daylight;
                        break;
                    case "TZOFFSETFROM":
                        i++;
                        // The sign applies to both parts, so "-0530" gives -5 hours and -30
                        // minutes.
                        int f = tokens[i][0] == '-' ? -1 : 1;
                        tzp.fromHH = f * int.Parse(tokens[i].Substring(1, 2));
                        tzp.fromMM = f * int.Parse(tokens[i].Substring(3, 2));
                        break;
                    case "TZOFFSETTO":
                        i++;
                        int t = tokens[i][0] == '-' ? -1 : 1;
                        tzp.toHH = t * int.Parse(tokens[i].Substring(1, 2));
                        tzp.toMM = t * int.Parse(tokens[i].Substring(3, 2));
                        break;
                    case "BYMONTH":
                        i++;
                        tzp.month = int.Parse(tokens[i]);
                        break;
                    case "BYDAY":
                        i++;
                        // The day is the last two characters and the week is what comes before, so
                        // "2SU" gives week 2 and "-1SU" week -1. Halving the day's index in the
                        // string gives 0 for SU through 6 for SA.
                        int dayStart = tokens[i].Length - 2;
                        tzp.week = int.Parse(tokens[i].Substring(0, dayStart));
                        tzp.day = ("SUMOTUWETHFRSA".IndexOf(tokens[i].Substring(dayStart, 2)) / 2);
                        break;
                }
                i++;
            }
            return tz;
        }

        public TimeZoneRFC2445()
        {
            if (timezones == null)
                timezones = new Dictionary<string, TimeZoneRFC2445>();

            standard = new TimeZonePeriod();
            daylight = new TimeZonePeriod();
        }

        /// <summary>
        /// Turns a time of the named zone into UTC by the zone's daylight offset from the day its
        /// BYMONTH/BYDAY rule gives up to the day of the standard one, and by the standard offset
        /// otherwise. A zone that was not parsed is taken as local time.
        /// </summary>
        public DateTime Adjust(DateTime DateTime, string TimeZoneName)
        {
            TimeZoneRFC2445 zone;
            if (!timezones.TryGetValue(TimeZoneName, out zone))
                return System.DateTime.SpecifyKind(DateTime, DateTimeKind.Local);

            TimeZonePeriod period = zone.standard;
            // Daylight is considered only when both periods carry a month rule; otherwise the
            // standard offset is always used.
            if (zone.daylight.month > 0 && zone.standard.month > 0)
            {
                DateTime from = changeDay(zone.daylight, DateTime.Year), to = changeDay(zone.standard, DateTime.Year);
                // from before to is a daylight span inside the year. Otherwise the span wraps the
                // year end: with daylight starting in month 10 and standard in month 4, times
                // after from or before to are daylight.
                if (from < to ? DateTime >= from && DateTime < to : DateTime >= from || DateTime < to)
                    period = zone.daylight;
            }
            // The ticks are reused as UTC and then the period's offset is subtracted, so 12:00 in
            // a +0200 period becomes 10:00 UTC.
            return new DateTime(DateTime.Ticks, DateTimeKind.Utc).AddHours(-period.toHH).AddMinutes(-period.toMM);
        }

        /// <summary>
        /// The day in the year that a period's rule names; week 5 or -1 is the last such day.
        /// </summary>
        private static DateTime changeDay(TimeZonePeriod Period, int Year)
        {
            // Only the month, week and weekday are set, so the change is taken at midnight of that
            // day rather than at the rule's hour.
            SYSTEMTIME rule = new SYSTEMTIME { Month = (short)Period.month, Day = (short)(Period.week < 0 ? 5 : Period.week), DayOfWeek = (short)Period.day };
            return new DateTime(Year, Period.month, TimeZoneInformation.actualDay(new SystemTime(rule), Year));
        }
    }
}
