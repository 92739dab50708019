/*
 * Guesses recurrence settings for a list of event times by comparing only the first two start
 * times. It tests, in order, a gap of a day, of one to four weeks, of one calendar month, of the
 * same weekday in the same week of the next month, and of one year, and keeps the first match. The
 * base gets the first event's start and end. The last event's start becomes EndDate. If no gap
 * matches, the frequency fields stay as the base set them.
 */
using System;
using System.Collections.Generic;

namespace Mitano.Model
    {
    public class RecurInfoGuess : RecurInfo
        {
        public RecurInfoGuess(List<EventTime> EventTimes)
            : base(EventTimes[0].StartTime, EventTimes[0].EndTime)
            {
            // A single event gives no gap to measure, so only the base values from the first event
            // are kept.
            if (EventTimes.Count <= 1)
                {
                // Keep it simple... just one shot
                return;
                }

            // Try and guess at reasonable recurring settings.
            DateTime date1 = EventTimes[0].StartTime;
            DateTime date2 = EventTimes[1].StartTime;

            // Set before any gap test, so it holds whether or not a frequency is found.
            EndDate = EventTimes[EventTimes.Count - 1].StartTime;

            // Comparisons use the whole DateTime, so the times of day must match too. Because the
            // order is fixed, a 28-day February followed by the same date in March passes the
            // four-week test before the monthly one.
            if (date1.AddDays(1) == date2)
                Frequency = RecurFrequency.Daily;
            else
                if (date1.AddDays(7) == date2)
                    {
                    Frequency = RecurFrequency.Weekly;
                    // The weekday number becomes one bit: Sunday (0) gives 1, Wednesday (3) gives
                    // 8.
                    DaysOfWeek = (RecurDays)(1 << (int)date1.DayOfWeek);
                    }
                else
                    if (date1.AddDays(14) == date2)
                        {
                        Frequency = RecurFrequency.Weekly;
                        DaysOfWeek = (RecurDays)(1 << (int)date1.DayOfWeek);
                        // The seven-day case leaves Interval as the base set it. Only the 14-, 21-
                        // and 28-day gaps set it.
                        Interval = 2;
                        }
                    else
                        if (date1.AddDays(21) == date2)
                            {
                            Frequency = RecurFrequency.Weekly;
                            DaysOfWeek = (RecurDays)(1 << (int)date1.DayOfWeek);
                            Interval = 3;
                            }
                        else
                            if (date1.AddDays(28) == date2)
                                {
                                Frequency = RecurFrequency.Weekly;
                                DaysOfWeek = (RecurDays)(1 << (int)date1.DayOfWeek);
                                Interval = 4;
                                }
                            else
                                if (date1.AddMonths(1) == date2)
                                    {
                                    Frequency = RecurFrequency.Monthly;
                                    // AddMonths clamps to the month's last day, so a 31st followed
                                    // by the last day of a shorter month also lands here.
                                    DayOfMonth = date1.Day;
                                    }
                                else
                                    if (isSameDayNextMonth(date1, date2))
                                        {
                                        Frequency = RecurFrequency.Monthly;
                                        // Week of month from the day number: day 15 gives 14/7 + 1
                                        // = 3, and day 7 gives 1.
                                        WeekOfMonth = ((date1.Day - 1) / 7) + 1;
                                        DaysOfWeek = (RecurDays)(1 << (int)date1.DayOfWeek);
                                        }
                                    else
                                        if (date1.AddYears(1) == date2)
                                            {
                                            // AddYears turns a 29 February into 28 February, so
                                            // that pair counts as yearly.
                                            Frequency = RecurFrequency.Yearly;
                                            MonthOfYear = date1.Month;
                                            DayOfMonth = date1.Day;
                                            }
            }

        private bool isSameDayNextMonth(DateTime date1, DateTime date2)
            {
            // Same weekday, same week of the month (days 1-7, 8-14, ...) and the following month;
            // AddMonths lets December roll into January.
            if (date1.DayOfWeek != date2.DayOfWeek)
                return false;

            if ((date1.Day - 1) / 7 != (date2.Day - 1) / 7)
                return false;

            if (date1.AddMonths(1).Month != date2.Month)
                return false;

            return true;
            }
        }
    }
