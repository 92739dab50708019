/*
 * Writes a RecurInfo as RFC 2445 text. DTSTART and DTEND are given in a zone named by tzid, then
 * one RRULE line holds only the parts that are set, and the VTIMEZONE block for that zone comes
 * last.
 */
using System;
using System.Text;
using Mitano.Common;

namespace Mitano.Model
{
    public static class RecurInfoPersistRFC2445
    {
        public static string GetRecurrence(RecurInfo RecurInfo)
        {
            StringBuilder sb = new StringBuilder();
            string tzid = "Mitano";

            sb.AppendFormat("DTSTART;TZID={0}:{1:yyyyMMddTHHmmss}\r\n", tzid, RecurInfo.StartTime);
            sb.AppendFormat("DTEND;TZID={0}:{1:yyyyMMddTHHmmss}\r\n", tzid, RecurInfo.FinishTime);

            // The week start is fixed to Sunday. Every later rule part ends with a semicolon, the
            // last one included.
            sb.AppendFormat("RRULE:FREQ={0};WKST=SU;", RecurInfo.Frequency.ToString().ToUpper());

            if (RecurInfo.EndDate != null)
            {
                sb.AppendFormat("UNTIL={0:yyyyMMddTHHmmssZ};", RecurInfo.EndDate.Value.ToUniversalTime());
            }

            if (RecurInfo.DaysOfWeek != null)
            {
                // A set WeekOfMonth is written before the days, so week 2 with Tuesday gives
                // BYDAY=2TU. Without it only the day list is written, such as MO,WE.
                sb.AppendFormat("BYDAY={0}{1};",(RecurInfo.WeekOfMonth == null ? "" : RecurInfo.WeekOfMonth.ToString()), DaysToString(RecurInfo.DaysOfWeek.Value));
            }

            if (RecurInfo.MonthOfYear != null)
            {
                sb.AppendFormat("BYMONTH={0};", RecurInfo.MonthOfYear);
            }

            if (RecurInfo.Interval != null)
            {
                sb.AppendFormat("INTERVAL={0};", RecurInfo.Interval);
            }

            if (RecurInfo.NumberOfOccurrences != null)
            {
                sb.AppendFormat("COUNT={0};", RecurInfo.NumberOfOccurrences);
            }

            sb.AppendFormat("\r\n{0}",TimeZoneInformation.GetICalFormat(tzid));

            return sb.ToString();
        }

        /// <summary>
        /// Doubles i from 1 up to the Saturday flag value, testing each bit. For each set bit it
        /// writes the first two letters of that day's enum name in upper case, so Monday becomes
        /// MO. The days are comma-separated in bit order.
        /// </summary>
        private static string DaysToString(RecurDays recurDays)
        {
            StringBuilder sb = new StringBuilder();
            int d = (int)recurDays;
            string comma = "";
            for (int i = 1; i <= (int)RecurDays.Saturday; i *= 2)
            {
                if ((i & d) > 0)
                {
                    sb.AppendFormat("{0}{1}", comma, ((RecurDays)i).ToString().Substring(0, 2).ToUpper());
                    comma = ",";
                }
            }
            return sb.ToString();
        }
    }
}
