/*
 * Parses RFC 2445 recurrence text into the RecurInfo fields. The constructor cuts out any
 * VTIMEZONE block and gives it to TimeZoneRFC2445.Parse, which registers the zone in a shared
 * table. It then splits the rest into tokens and reads each property's value from the tokens after
 * its name. getTime turns each time into local time through the registered zone named by the TZID.
 * An RDATE is kept as a list of periods and takes precedence over the rule fields when Value is
 * written back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mitano.Common;

namespace Mitano.Model
{
    public class RecurInfoRFC2445 : RecurInfo
    {
        /// <summary>
        /// Starts as an empty zone and is replaced when the text has a VTIMEZONE. Adjust looks
        /// zones up in the shared table by name, so this instance only serves as the receiver of
        /// that call.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public TimeZoneRFC2445 tz { get; set; }

        /// <summary>
        /// The periods of an RDATE, null when the text has none.
        /// </summary>
        private List<EventTime> rdates;

        public RecurInfoRFC2445(string Value)
        {
            tz = new TimeZoneRFC2445();
            int d1 = Value.IndexOf("BEGIN:VTIMEZONE", StringComparison.InvariantCultureIgnoreCase);
            int d2 = Value.LastIndexOf("END:VTIMEZONE", StringComparison.InvariantCultureIgnoreCase);
            string vtzone;
            if (d1 >= 0 && d2 >= 0 && d2 > d1)
            {
                // 13 is the length of "END:VTIMEZONE", so the cut runs through the end marker. The
                // same span is removed so that the block's TZID, BYDAY and BYMONTH tokens are not
                // read as the rule's own.
                vtzone = Value.Substring(d1, d2 - d1 + 13);
                tz = TimeZoneRFC2445.Parse(vtzone);
                Value = Value.Remove(d1, d2 - d1 + 13);
            }

            // Splitting on ':', ';', '=' and line breaks turns "RRULE:FREQ=WEEKLY;BYDAY=MO,WE"
            // into RRULE, FREQ, WEEKLY, BYDAY and MO,WE, with commas kept inside tokens.
            // Upper-casing makes names match the cases. Tokens no case names, like RRULE, are
            // stepped over.
            string[] tokens = Value.ToUpper().Split(new char[] { ':', ';', '=', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            bool hasTZData = false;
            // Shared across cases, so the zone named by the last DTSTART, DTEND or UNTIL is also
            // used for the RDATE periods.
            string tzName = "";
            while (i < tokens.Length)
            {

                string token = tokens[i];
                switch (token)
                {
                    case "DTSTART":
                        i++;
                        // "DTSTART;TZID=N:yyyyMMddTHHmmss" becomes DTSTART, TZID, N, time, so
                        // skipping two tokens lands on the time; a VALUE=DATE-TIME is skipped too.
                        if (tokens[i] == "VALUE") i += 2;
                        // Reading the first four characters assumes the token has at least four.
                        hasTZData = tokens[i].Substring(0, 4) == "TZID";
                        tzName = hasTZData ? tokens[i + 1] : "";
                        if (hasTZData) i += 2;
                        StartTime = getTime(tokens[i], tzName);
                        break;

                    case "DTEND":
                        i++;
                        if (tokens[i] == "VALUE") i += 2;
                        hasTZData = tokens[i].Substring(0, 4) == "TZID";
                        tzName = hasTZData ? tokens[i + 1] : "";
                        if (hasTZData) i += 2;
                        FinishTime = getTime(tokens[i], tzName);
                        break;

                    case "RDATE":
                        i++;
                        // "RDATE;VALUE=PERIOD:start/end,start/end" as RecurInfoRDate writes it.
                        if (tokens[i] == "VALUE") i += 2;
                        rdates = new List<EventTime>();
                        // Each period is split at '/'. A period without one uses the same time for
                        // its start and end, since times.Length - 1 is then 0.
                        foreach (string period in tokens[i].Split(','))
                        {
                            string[] times = period.Split('/');
                            rdates.Add(new EventTime(getTime(times[0], tzName), getTime(times[times.Length - 1], tzName)));
                        }
                        break;

                    case "INTERVAL":
                        i++;
                        Interval = int.Parse(tokens[i]);
                        break;

                    case "COUNT":
                        i++;
                        NumberOfOccurrences = int.Parse(tokens[i]);
                        break;

                    case "FREQ":
                        i++;
                        if (tokens[i] == "DAILY")
                            Frequency = RecurFrequency.Daily;
                        else if (tokens[i] == "WEEKLY")
                            Frequency = RecurFrequency.Weekly;
                        else if (tokens[i] == "MONTHLY")
                            Frequency = RecurFrequency.Monthly;
                        else if (tokens[i] == "YEARLY")
                            Frequency = RecurFrequency.Yearly;
                        break;

                    case "BYDAY":
                        i++;
                        // The days are reset to none first. Substring search then sets every day
                        // named in the token, so "MO,WE" sets Monday and Wednesday and "2TU" sets
                        // Tuesday.
                        DaysOfWeek = 0;
                        if (tokens[i].IndexOf("SU") >= 0)
                            DaysOfWeek = (DaysOfWeek ?? 0) | RecurDays.Sunday;

                        if (tokens[i].IndexOf("MO") >= 0)
                            DaysOfWeek = (DaysOfWeek ?? 0) | RecurDays.Monday;

                        if (tokens[i].IndexOf("TU") >= 0)
                            DaysOfWeek = (DaysOfWeek ?? 0) | RecurDays.Tuesday;

                        if (tokens[i].IndexOf("WE") >= 0)
                            DaysOfWeek = (DaysOfWeek ?? 0) | RecurDays.Wednesday;

                        if (tokens[i].IndexOf("TH") >= 0)
                            DaysOfWeek = (DaysOfWeek ?? 0) | RecurDays.Thursday;

                        if (tokens[i].IndexOf("FR") >= 0)
                            DaysOfWeek = (DaysOfWeek ?? 0) | RecurDays.Friday;

                        if (tokens[i].IndexOf("SA") >= 0)
                            DaysOfWeek = (DaysOfWeek ?? 0) | RecurDays.Saturday;

                        // Length 4 is read as a "-1" prefix, as in "-1FR", giving -1. Length 3
                        // reads the leading digit, so "2TU" gives 2. Other lengths, such as a list
                        // of days, leave WeekOfMonth as it was.
                        if (tokens[i].Length == 4)
                            WeekOfMonth = -1;
                        else if (tokens[i].Length == 3)
                            WeekOfMonth = int.Parse(tokens[i].Substring(0, 1));

                        break;

                    case "BYMONTH":
                        i++;
                        MonthOfYear = int.Parse(tokens[i]);
                        break;

                    case "BYMONTHDAY":
                        i++;
                        DayOfMonth = int.Parse(tokens[i]);
                        break;

                    case "UNTIL":
                        i++;
                        hasTZData = tokens[i].Substring(0, 4) == "TZID";
                        tzName = hasTZData ? tokens[i + 1] : "";
                        if (hasTZData) i += 2;
                        EndDate = getTime(tokens[i], tzName);
                        break;

                }
                // Every case leaves i on the last token it used, so this step moves on to the next
                // property name.
                i++;
            }
        }

        /// <summary>
        /// The expected layout is yyyyMMddTHHmmss with an optional Z. Offsets 9, 11 and 13 step
        /// over the 'T' at index 8. A date alone (VALUE=DATE) is taken at midnight.
        /// </summary>
        private DateTime getTime(string value, string tzName)
        {
            DateTime result = DateTime.MinValue;
            // A date alone has eight characters. Appending T000000 lets the fixed offsets below
            // read it as midnight.
            if (value.Length == 8) value += "T000000";

            int y = int.Parse(value.Substring(0, 4));
            int M = int.Parse(value.Substring(4, 2));
            int d = int.Parse(value.Substring(6, 2));
            int h = int.Parse(value.Substring(9, 2));
            int m = int.Parse(value.Substring(11, 2));
            int s = int.Parse(value.Substring(13, 2));

            // A Z after the first character marks UTC. Any other time is converted from the named
            // zone.
            if (value.IndexOf("Z") > 0)
                result = new DateTime(y, M, d, h, m, s, DateTimeKind.Utc);
            else
                result = tz.Adjust(new DateTime(y, M, d, h, m, s, DateTimeKind.Unspecified), tzName);

            // Adjust gives UTC, or local time for a zone it does not know.
            return result.ToLocalTime();
        }

        /// <summary>
        /// An RDATE read is written back as one; otherwise the rule fields are.
        /// </summary>
        public override string Value { get { return rdates == null ? base.Value : new RecurInfoRDate(rdates).Value; } }
    }
}
