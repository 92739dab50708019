/*
 * Builds iCalendar text for a fixed list of occurrences: DTSTART and DTEND come from the first
 * event time, and the RDATE PERIOD line lists every event time as start/end, all converted to UTC.
 * An empty list fails at eventTimes[0].
 */
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using Mitano.Model;

namespace Mitano.Model
{
    public class RecurInfoRDate : RecurInfo
    {
        private List<EventTime> eventTimes;
        /// <summary>
        /// Representasjon av en komplett gjentagende liste
        /// </summary>
        public RecurInfoRDate(List<EventTime> EventTimes)
        {
            // Stores the caller's list reference, so later changes to it show up in the text.
            eventTimes = EventTimes;
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("DTSTART;VALUE=DATE-TIME:{0:yyyyMMddTHHmmssZ}\r\n", eventTimes[0].StartTime.ToUniversalTime());
            sb.AppendFormat("DTEND;VALUE=DATE-TIME:{0:yyyyMMddTHHmmssZ}\r\n", eventTimes[0].EndTime.ToUniversalTime());
            sb.AppendFormat("RDATE;VALUE=PERIOD");

            // The first period follows ':' and the rest follow ','; two times give
            // "RDATE;VALUE=PERIOD:A/B,C/D".
            char sep = ':';
            foreach (EventTime et in eventTimes)
            {
                sb.AppendFormat("{0}{1:yyyyMMddTHHmmssZ}/{2:yyyyMMddTHHmmssZ}", sep, et.StartTime.ToUniversalTime(), et.EndTime.ToUniversalTime());
                if (sep != ',')
                    sep = ',';
            }
            return sb.ToString();
        }

        /// <summary>
        /// The RDATE text above, which is what a calendar saves.
        /// </summary>
        public override string Value { get { return ToString(); } }
    }
}
