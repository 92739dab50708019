/*
 * Holds calendar recurrence rules in a form independent of Exchange, fills them from an Exchange
 * Web Services recurrence pattern, and builds such a pattern back from them. RecurInfoExchange
 * reads the pattern type into Frequency and the matching day, week and month fields, while
 * RecurInfoPersistExchange.GetRecurrence reverses that mapping. Both directions share one
 * encoding: DaysOfWeek is a combined flag set, WeekOfMonth is 1-based with -1 for the last week,
 * and a set DayOfMonth marks an absolute monthly or yearly rule rather than a relative one.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using Recurrence = Microsoft.Exchange.WebServices.Data.Recurrence;

namespace Mitano.Model {
	/// <summary>
	/// Recurrence information for appointments and meetings
	/// </summary>
	public class RecurInfo {
		public DateTime StartTime { get; set; }
		public DateTime FinishTime { get; set; }
		public RecurFrequency Frequency { get; set; }
		public DateTime? EndDate { get; set; }
		public int? NumberOfOccurrences { get; set; }
		public int? Interval { get; set; }
		public int? DayOfMonth { get; set; }
		public int? DayOfYear { get; set; }
		public RecurDays? DaysOfWeek { get; set; }
		/// <summary>
		/// Counts from 1 for the first week, with -1 standing for the last week of the month.
		/// </summary>
		public int? WeekOfMonth { get; set; }
		public int? WeekOfYear { get; set; }
		public int? MonthOfYear { get; set; }
		public RecurMonths? MonthsOfYear { get; set; }
		public string TimeZoneInfo;

		/// <summary>
		/// Instantiate a RecurInfo object
		/// </summary>
		public RecurInfo() { }

		/// <summary>
		/// Instantiate a RecurInfo object specifying start 
		/// and end times.
		/// </summary>
		public RecurInfo(DateTime StartTime, DateTime FinishTime):this() {
			this.StartTime = StartTime;
			this.FinishTime = FinishTime;
		}

		/// <summary>
		/// Returns the RFC 2445 formatted string representing the current object.
		/// </summary>
		public virtual string Value {
			get {
				// Nothing is cached, so every read formats the current field values again.
				return RecurInfoPersistRFC2445.GetRecurrence(this);
			}
		}

	}




	/// <summary>
	/// Recurrence information object provided with exchange web services calendar items and meetings.
	/// </summary>
	public class RecurInfoExchange : RecurInfo {

		/// <summary>
		/// Instantiate a recurrence information object.
		/// </summary>
		/// <param name="StartTime">Appointment start date and time</param>
		/// <param name="FinishTime">Appointment end date and time</param>
		/// <param name="r">An Exchange Web Services recurrence object</param>
		public RecurInfoExchange(DateTime StartTime, DateTime FinishTime, Microsoft.Exchange.WebServices.Data.Recurrence r) : base(StartTime, FinishTime) {
			this.EndDate = r.EndDate;
			this.NumberOfOccurrences = r.NumberOfOccurrences;
			
			// Only interval-based patterns carry an Interval; yearly patterns are not among them,
			// so Interval stays null for them.
			if (r is Microsoft.Exchange.WebServices.Data.Recurrence.IntervalPattern) {
				this.Interval = ((Microsoft.Exchange.WebServices.Data.Recurrence.IntervalPattern)r).Interval;
            }

			// The branch taken sets Frequency and just the fields its pattern type has; the others
			// stay null, and GetRecurrence later relies on that to pick a pattern type.
			if(r is Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern) {
				this.Frequency = RecurFrequency.Daily;
			} else if(r is Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern) {
				Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern p = (Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)r;
				this.Frequency = RecurFrequency.Weekly;

				// DaysOfWeek is nullable, and OR with null gives null, so it must start at zero
				// before the weekly days are merged into it.
				this.DaysOfWeek = (RecurDays)0;
				foreach(DayOfTheWeek day in p.DaysOfTheWeek) {
					this.DaysOfWeek = this.DaysOfWeek | dayOfTheWeekToDays(day);
				}
			} else if(r is Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern) {
				Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern p = (Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern)r;
				this.Frequency = RecurFrequency.Monthly;
				this.DayOfMonth = p.DayOfMonth;
			} else if(r is Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern) {
				Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern p = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)r;
				this.Frequency = RecurFrequency.Monthly;
				this.DaysOfWeek = this.dayOfTheWeekToDays(p.DayOfTheWeek);
				// The library's index runs from 0 for the first week, so First becomes 1 and
				// Fourth becomes 4, while Last is stored as -1.
				this.WeekOfMonth = p.DayOfTheWeekIndex == DayOfTheWeekIndex.Last ? -1 : (((int)p.DayOfTheWeekIndex) + 1);
			} else if(r is Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern) {
				Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern p = (Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern)r;
				this.Frequency = RecurFrequency.Yearly;
				this.DayOfMonth = p.DayOfMonth;
				// The library's Month enumeration numbers January as 1, so MonthOfYear gets 1 to
				// 12.
				this.MonthOfYear = (int)p.Month;
			} else if(r is Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern) {
				Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern p = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)r;
				this.Frequency = RecurFrequency.Yearly;
				this.DaysOfWeek = this.dayOfTheWeekToDays(p.DayOfTheWeek);
				this.WeekOfMonth = p.DayOfTheWeekIndex == DayOfTheWeekIndex.Last ? -1 : (((int)p.DayOfTheWeekIndex) + 1);
				this.MonthOfYear = (int)p.Month;
			}
		}

		private RecurDays dayOfTheWeekToDays(DayOfTheWeek value) {
			// The grouped values expand into several flags: Weekday gives Monday through Friday,
			// and WeekendDay gives Saturday and Sunday.
			if(value == DayOfTheWeek.Weekday) {
				return RecurDays.Monday
					| RecurDays.Tuesday
					| RecurDays.Wednesday
					| RecurDays.Thursday
					| RecurDays.Friday;
			} else if(value == DayOfTheWeek.WeekendDay) {
				return RecurDays.Sunday
					| RecurDays.Saturday;
			} else {
				// A single day becomes one bit at its ordinal position; for example, ordinal 3
				// gives 1 << 3 = 8.
				return (RecurDays)(1 << ((int)value));
			}
		}
	}


	/// <summary>
	/// Serialisation provider for Exchange Web Services Recurrence objects.
	/// </summary>
	public static class RecurInfoPersistExchange {

		/// <summary>
		/// Creates an Exchange Web Services recurrence object from the specified recurrence information.
		/// </summary>
		/// <param name="RecurInfo">Recurrence information</param>
		/// <returns>A recurrence object containing the specified information</returns>
		public static Recurrence GetRecurrence(RecurInfo RecurInfo) {
			Recurrence r = null;

			// Any other frequency leaves r null, and null is returned. An end date clears the
			// number of occurrences, so it is set only for a series without a count.
			switch(RecurInfo.Frequency) {
				case RecurFrequency.Daily:
					Recurrence.DailyPattern daily = new Recurrence.DailyPattern();

					daily.NumberOfOccurrences = RecurInfo.NumberOfOccurrences;
					daily.StartDate = RecurInfo.StartTime;
					if(!RecurInfo.NumberOfOccurrences.HasValue)
						daily.EndDate = RecurInfo.EndDate;

					// Without an interval the series repeats every period.
					daily.Interval = RecurInfo.Interval ?? 1;

					r = daily;
					break;
				case RecurFrequency.Weekly:
					Recurrence.WeeklyPattern weekly = new Recurrence.WeeklyPattern();

					weekly.NumberOfOccurrences = RecurInfo.NumberOfOccurrences;
					weekly.StartDate = RecurInfo.StartTime;
					if(!RecurInfo.NumberOfOccurrences.HasValue)
						weekly.EndDate = RecurInfo.EndDate;

					weekly.Interval = RecurInfo.Interval ?? 1;

					// Days are added directly to the collection that the new weekly pattern
					// already owns.
					daysToDaysOfTheWeek(RecurInfo.DaysOfWeek, weekly.DaysOfTheWeek);

					r = weekly;
					break;
				case RecurFrequency.Monthly:
					
					// A set DayOfMonth selects the fixed-date pattern; otherwise the rule is read
					// as a weekday within a given week, which matches how the RecurInfoExchange
					// constructor fills these fields.
					if(RecurInfo.DayOfMonth.HasValue) {
						Recurrence.MonthlyPattern monthly = new Recurrence.MonthlyPattern();

						monthly.NumberOfOccurrences = RecurInfo.NumberOfOccurrences;
						monthly.StartDate = RecurInfo.StartTime;
						if(!RecurInfo.NumberOfOccurrences.HasValue)
							monthly.EndDate = RecurInfo.EndDate;

						monthly.Interval = RecurInfo.Interval ?? 1;
						monthly.DayOfMonth = RecurInfo.DayOfMonth ?? 0;

						r = monthly;
					} else {
						Recurrence.RelativeMonthlyPattern monthly = new Recurrence.RelativeMonthlyPattern();

						monthly.NumberOfOccurrences = RecurInfo.NumberOfOccurrences;
						monthly.StartDate = RecurInfo.StartTime;
						if(!RecurInfo.NumberOfOccurrences.HasValue)
							monthly.EndDate = RecurInfo.EndDate;
						monthly.Interval = RecurInfo.Interval ?? 1;

						monthly.DayOfTheWeek = daysToDayOfTheWeek(RecurInfo.DaysOfWeek);
						// This reverses the constructor's mapping: -1 becomes Last, and a
						// WeekOfMonth of 2 becomes index 1, the second week.
						monthly.DayOfTheWeekIndex = ((RecurInfo.WeekOfMonth ?? 0) == -1) ? DayOfTheWeekIndex.Last : (DayOfTheWeekIndex)((RecurInfo.WeekOfMonth ?? 0) - 1);

						r = monthly;
					}
					break;
				case RecurFrequency.Yearly:
					// The yearly patterns get no Interval because the library's yearly pattern
					// types do not have one.
					if(RecurInfo.DayOfMonth.HasValue) {
						Recurrence.YearlyPattern yearly = new Recurrence.YearlyPattern();
	
						yearly.NumberOfOccurrences = RecurInfo.NumberOfOccurrences;
						yearly.StartDate = RecurInfo.StartTime;
						if(!RecurInfo.NumberOfOccurrences.HasValue)
							yearly.EndDate = RecurInfo.EndDate;

						yearly.DayOfMonth = RecurInfo.DayOfMonth ?? 0;
						yearly.Month = (Month)(RecurInfo.MonthOfYear ?? 0);
					
						r = yearly;
					} else {
						Recurrence.RelativeYearlyPattern yearly = new Recurrence.RelativeYearlyPattern();

						yearly.NumberOfOccurrences = RecurInfo.NumberOfOccurrences;
						yearly.StartDate = RecurInfo.StartTime;
						if(!RecurInfo.NumberOfOccurrences.HasValue)
							yearly.EndDate = RecurInfo.EndDate;

						yearly.DayOfTheWeek = daysToDayOfTheWeek(RecurInfo.DaysOfWeek);
						yearly.DayOfTheWeekIndex = ((RecurInfo.WeekOfMonth ?? 0) == -1) ? DayOfTheWeekIndex.Last : (DayOfTheWeekIndex)((RecurInfo.WeekOfMonth ?? 0) - 1);
						
						yearly.Month = (Month)(RecurInfo.MonthOfYear ?? 0);

						r = yearly;
					}
					break;
			}

			return r;
		}

		private static void daysToDaysOfTheWeek(RecurDays? value, DayOfTheWeekCollection coll) {
			// The lifted & on a null value gives null, and null > 0 is false, so a null DaysOfWeek
			// adds no days. Each set flag adds its day once, in order from Sunday to Saturday.
			if((int?)(value & RecurDays.Sunday) > 0) {
				coll.Add(DayOfTheWeek.Sunday);
			}
			if((int?)(value & RecurDays.Monday) > 0) {
				coll.Add(DayOfTheWeek.Monday);
			}
			if((int?)(value & RecurDays.Tuesday) > 0) {
				coll.Add(DayOfTheWeek.Tuesday);
			}
			if((int?)(value & RecurDays.Wednesday) > 0) {
				coll.Add(DayOfTheWeek.Wednesday);
			}
			if((int?)(value & RecurDays.Thursday) > 0) {
				coll.Add(DayOfTheWeek.Thursday);
			}
			if((int?)(value & RecurDays.Friday) > 0) {
				coll.Add(DayOfTheWeek.Friday);
			}
			if((int?)(value & RecurDays.Saturday) > 0) {
				coll.Add(DayOfTheWeek.Saturday);
			}
		}

		/// <summary>
		/// Only one day value can be returned, so the checks run in priority order. All five
		/// weekday flags give Weekday even if weekend flags are also set; for example, all seven
		/// days give Weekday. Saturday with Sunday gives WeekendDay. Otherwise the first set flag
		/// from Sunday onward wins, so Tuesday with Thursday gives Tuesday.
		/// </summary>
		private static DayOfTheWeek daysToDayOfTheWeek(RecurDays? value) {
			if((int?)(value & RecurDays.Monday) > 0
				&& (int?)(value & RecurDays.Tuesday) > 0
				&& (int?)(value & RecurDays.Wednesday) > 0
				&& (int?)(value & RecurDays.Thursday) > 0
				&& (int?)(value & RecurDays.Friday) > 0) {
				return DayOfTheWeek.Weekday;
			} else if((int?)(value & RecurDays.Saturday) > 0
				&& (int?)(value & RecurDays.Sunday) > 0) {
				return DayOfTheWeek.WeekendDay;
			} else if((int?)(value & RecurDays.Sunday) > 0) {
				return DayOfTheWeek.Sunday;
			} else if((int?)(value & RecurDays.Monday) > 0) {
				return DayOfTheWeek.Monday;
			} else if((int?)(value & RecurDays.Tuesday) > 0) {
				return DayOfTheWeek.Tuesday;
			} else if((int?)(value & RecurDays.Wednesday) > 0) {
				return DayOfTheWeek.Wednesday;
			} else if((int?)(value & RecurDays.Thursday) > 0) {
				return DayOfTheWeek.Thursday;
			} else if((int?)(value & RecurDays.Friday) > 0) {
				return DayOfTheWeek.Friday;
			} else if((int?)(value & RecurDays.Saturday) > 0) {
				return DayOfTheWeek.Saturday;
			} else {
				// Reached when no flag is set or the value is null, which yields the any-day
				// value.
				return DayOfTheWeek.Day;
			}
		}
	}
}
