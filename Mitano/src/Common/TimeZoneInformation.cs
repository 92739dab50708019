using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Mitano.Common
    {
    /// <summary>Internal use only - don't mess. Used by TimeZoneInfo list</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
        {
        /// <summary>
        /// Eight 16-bit fields in sequence, matching the Win32 SYSTEMTIME layout.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)] public short Year;
	    [MarshalAs(UnmanagedType.U2)] public short Month;
	    [MarshalAs(UnmanagedType.U2)] public short DayOfWeek;
	    [MarshalAs(UnmanagedType.U2)] public short Day;
	    [MarshalAs(UnmanagedType.U2)] public short Hour;
	    [MarshalAs(UnmanagedType.U2)] public short Minute;
	    [MarshalAs(UnmanagedType.U2)] public short Second;
	    [MarshalAs(UnmanagedType.U2)] public short Milliseconds;
    
        /// <summary>This structure exists to allow creation from a System DateTime.</summary>
        public SYSTEMTIME(DateTime dt)
            {
            // Only the time is important...
            dt = dt.ToUniversalTime(); 
            // The date is converted to UTC first, so the fields hold UTC values.
            Year = (short)dt.Year;
            Month = (short)dt.Month;
            DayOfWeek = (short)dt.DayOfWeek;
            Day = (short)dt.Day;
            Hour = (short)dt.Hour;
            Minute = (short)dt.Minute;
            Second = (short)dt.Second;
            Milliseconds = (short)dt.Millisecond;
            }
        }

    /// <summary>Copy of SYSTEMTIME, using a Class rather than a structure</summary>
    public class SystemTime
        {
        public short Year { get; set; }
        public short Month { get; set; }
        public short DayOfWeek { get; set; }
        public short Day { get; set; }
        public short Hour { get; set; }
        public short Minute { get; set; }
        public short Second { get; set; }
        public short Milliseconds { get; set; }

        /// <summary>
        /// A class copy that the property grid can expand through ExpandableObjectConverter.
        /// </summary>
        public SystemTime(SYSTEMTIME st)
            {
            Year = st.Year;
            Month = st.Month;
            DayOfWeek = st.DayOfWeek;
            Day = st.Day;
            Hour = st.Hour;
            Minute = st.Minute;
            Second = st.Second;
            Milliseconds = st.Milliseconds;
            }
        }

    public class TimeZoneInformation
        {
        private static string iCal;

        /// <summary>
        /// Fills the struct from Windows. The return value is ignored.
        /// </summary>
        [DllImport("kernel32")]
        extern static UInt32 GetTimeZoneInformation(out TimeZoneInfo lpTimeZoneInformation);

        /// <summary>
        /// Minutes in the Win32 sense: UTC = local time + Bias.
        /// </summary>
        public int Bias { get; set; }
        public string StandardName { get; set; }
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SystemTime StandardDate { get; set; }
        public int StandardBias { get; set; }
        public string DaylightName { get; set; }
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SystemTime DaylightDate { get; set; }
        public int DaylightBias { get; set; }

        public TimeZoneInformation(TimeZoneInfo tzi)
            {
            Bias = tzi.Bias;

            StandardName = tzi.StandardName;
            StandardDate = new SystemTime(tzi.StandardDate);
            StandardBias = tzi.StandardBias;

            DaylightName = tzi.DaylightName;
            DaylightDate = new SystemTime(tzi.DaylightDate);
            DaylightBias = tzi.DaylightBias;
            }

        public static TimeZoneInformation GetTimeZone()
            {
            // Poor naming convention - Structure is TimeZoneInformation and this gets its info...
            TimeZoneInfo info;
            GetTimeZoneInformation(out info);
            return new TimeZoneInformation(info);
            }

        /// <summary>
        /// Outlook doesn't need these, Google does...
        /// </summary>
        public static string GetICalFormat(string Name)
            {
            // The result is cached in a static field, so the name given on the first call stays in
            // the text and later names are ignored.
            if (string.IsNullOrEmpty(iCal))
                getICalFormat(Name);
            return iCal;
            }

        /// <summary>
        /// From http://forums.microsoft.com/msdn/showpost.aspx?postid=1952166&siteid=1&sb=5&d=1&at=7&ft=11&tf=0&pageid=0
        /// </summary>
        private static void getICalFormat(string name)
            {
            int year = DateTime.Now.Year - 1; // Last year, because eg. 31 Mar 2005 is last sun in Mar...
            TimeZoneInformation tz = GetTimeZone();
            string[] days = new string[] { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

            // Offset example: a combined bias of -60 gives +01 and 00, written "+0100". A bias of
            // -330 gives +05 and 30, written "+0530", and a bias of 300 gives "-0500".
            int bias = tz.Bias + tz.StandardBias;
            int signbias1 = -bias / 60;
            int bias1 = Math.Abs(bias) % 60;

            bias = tz.Bias + tz.DaylightBias;
            int signbias2 = -bias / 60;
            int bias2 = Math.Abs(bias) % 60;

            // A zone without daylight saving time has no change date (month 0): it gets a STANDARD
            // block alone, in force from the first of January.
            bool daylight = tz.StandardDate.Month != 0;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("BEGIN:VTIMEZONE\r\n");
            sb.AppendFormat("TZID:{0}\r\n", name);

            // This is the Standard (DST)
            sb.AppendFormat("BEGIN:STANDARD\r\n");
            // The STANDARD block goes from the daylight offset to the standard offset; the
            // DAYLIGHT block below does the reverse.
            sb.AppendFormat("TZOFFSETFROM:{0:+00;-00}{1:00}\r\n", signbias2, bias2);
            sb.AppendFormat("TZOFFSETTO:{0:+00;-00}{1:00}\r\n", signbias1, bias1);
            sb.AppendFormat("TZNAME:{0}\r\n", tz.StandardName);
            sb.AppendFormat("DTSTART:{0:0000}{1:00}{2:00}T{3:00}{4:00}00\r\n", year, daylight ? tz.StandardDate.Month : 1, daylight ? actualDay(tz.StandardDate, year) : 1, tz.StandardDate.Hour, tz.StandardDate.Minute);
            // Day is used as a week-of-month number here, e.g. month 10, Day 5, Sunday gives
            // "BYMONTH=10;BYDAY=5SU".
            if (daylight)
                sb.AppendFormat("RRULE:FREQ=YEARLY;BYMONTH={0};BYDAY={1}{2}\r\n", tz.StandardDate.Month, tz.StandardDate.Day, days[tz.StandardDate.DayOfWeek]);
            sb.AppendFormat("END:STANDARD\r\n");

            // This is the Daylight settings
            if (daylight)
                {
                sb.AppendFormat("BEGIN:DAYLIGHT\r\n");
                sb.AppendFormat("TZOFFSETFROM:{0:+00;-00}{1:00}\r\n", signbias1, bias1);
                sb.AppendFormat("TZOFFSETTO:{0:+00;-00}{1:00}\r\n", signbias2, bias2);
                sb.AppendFormat("TZNAME:{0}\r\n", tz.StandardName); // Bug in .NET - same name as STANDARD
                sb.AppendFormat("DTSTART:{0:0000}{1:00}{2:00}T{3:00}{4:00}00\r\n", year, tz.DaylightDate.Month, actualDay(tz.DaylightDate, year), tz.DaylightDate.Hour, tz.DaylightDate.Minute);
                sb.AppendFormat("RRULE:FREQ=YEARLY;BYMONTH={0};BYDAY={1}{2}\r\n", tz.DaylightDate.Month, tz.DaylightDate.Day, days[tz.DaylightDate.DayOfWeek]);
                sb.AppendFormat("END:DAYLIGHT\r\n");
                }

            sb.AppendFormat("END:VTIMEZONE\r\n");
            iCal = sb.ToString();
            // Done!
            }

        /// <summary>Find actual day of month</summary>
        internal static int actualDay(SystemTime systemTime, int year)
            {
            DateTime monthStartDate = new DateTime(year, systemTime.Month, 1);
            int monthStartDayOfWeek = (int)monthStartDate.DayOfWeek;

            // Example: a month starting on Wednesday (3), asking for the 2nd Sunday (Day 2,
            // DayOfWeek 0), gives 7*1 + 0 - 3 = 4, plus 7 = 11, so day 12.
            int dayOfMonth = (7 * (systemTime.Day - 1) + systemTime.DayOfWeek) - monthStartDayOfWeek;

            if (monthStartDayOfWeek > systemTime.DayOfWeek)
                dayOfMonth += 7;

            DateTime actual = monthStartDate.AddDays(dayOfMonth);

            // Week 5 means the last such day of the month
            if (actual.Month != monthStartDate.Month)
                actual = actual.AddDays(-7);

            return actual.Day;
            }
        }
    }
