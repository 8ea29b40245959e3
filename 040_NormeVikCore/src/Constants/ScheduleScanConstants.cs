/*
 * Provides calendar constants and lookup tables for scheduled scans. Two maps turn this code's day
 * and month enums into the DaysOfWeek and MonthsOfYear types of the event-hub subscription
 * library. A third table groups months by their last day. The quarter constants agree with each
 * other: 3 × 4 = 12.
 */
using System.Collections.Generic;

using NormeVik.Core.Enums;

using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;

namespace NormeVik.Core.Constants
{
    public class ScheduleScanConstants
    {
        public static readonly int EVENT_SUCCESS = 0;

        public static readonly int MONTHS_IN_A_QUARTER = 3;

        public static readonly int QUARTERS_IN_A_YEAR = 4;

        public static readonly int MONTHS_IN_A_YEAR = 12;
        
        /// <summary>
        /// Has an entry for every ScheduleScanDaysOfWeek value, AllDays included. An undefined
        /// value cast to the enum throws KeyNotFoundException when used as an index.
        /// </summary>
        public static readonly Dictionary<ScheduleScanDaysOfWeek, DaysOfWeek>  
            ScheduleScanDaysOfWeekToDaysOfWeekMap = new Dictionary<ScheduleScanDaysOfWeek, DaysOfWeek>()
            {
                { ScheduleScanDaysOfWeek.Sunday, DaysOfWeek.Sunday },
                { ScheduleScanDaysOfWeek.Monday, DaysOfWeek.Monday },
                { ScheduleScanDaysOfWeek.Tuesday, DaysOfWeek.Tuesday },
                { ScheduleScanDaysOfWeek.Wednesday, DaysOfWeek.Wednesday },
                { ScheduleScanDaysOfWeek.Thursday, DaysOfWeek.Thursday },
                { ScheduleScanDaysOfWeek.Friday, DaysOfWeek.Friday },
                { ScheduleScanDaysOfWeek.Saturday, DaysOfWeek.Saturday },
                { ScheduleScanDaysOfWeek.AllDays, DaysOfWeek.AllDays }
            };
        
        /// <summary>
        /// Covers only January through December. AllMonths and its alias Everymonth have no entry,
        /// so indexing with them throws KeyNotFoundException and TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<ScheduleScanMonthsOfYear, MonthsOfYear>  
            ScheduleScanMonthsOfYearToMonthsOfYearMap = new Dictionary<ScheduleScanMonthsOfYear, MonthsOfYear>()
            {
                { ScheduleScanMonthsOfYear.January, MonthsOfYear.January },
                { ScheduleScanMonthsOfYear.February, MonthsOfYear.February },
                { ScheduleScanMonthsOfYear.March, MonthsOfYear.March },
                { ScheduleScanMonthsOfYear.April, MonthsOfYear.April },
                { ScheduleScanMonthsOfYear.May, MonthsOfYear.May },
                { ScheduleScanMonthsOfYear.June, MonthsOfYear.June },
                { ScheduleScanMonthsOfYear.July, MonthsOfYear.July },
                { ScheduleScanMonthsOfYear.August, MonthsOfYear.August },
                { ScheduleScanMonthsOfYear.September, MonthsOfYear.September },
                { ScheduleScanMonthsOfYear.October, MonthsOfYear.October },
                { ScheduleScanMonthsOfYear.November, MonthsOfYear.November },
                { ScheduleScanMonthsOfYear.December, MonthsOfYear.December }
            };
        
        /// <summary>
        /// Keyed by the last day number; each value ORs month values together, so it is tested with
        /// a bitwise AND. To check that April ends on day 30: (LastDayOfMonths[30] &amp;
        /// MonthsOfYear.April) != 0. February appears only under 28, so no key covers a leap-year
        /// 29.
        /// </summary>
        public static readonly Dictionary<int, MonthsOfYear> LastDayOfMonths = new Dictionary<int, MonthsOfYear>
            {
                {
                    28, MonthsOfYear.February
                },
                {
                    30, MonthsOfYear.September | 
                        MonthsOfYear.June |
                        MonthsOfYear.November | 
                        MonthsOfYear.April
                },
                {
                    31, MonthsOfYear.January |
                        MonthsOfYear.March | MonthsOfYear.May |
                        MonthsOfYear.July | 
                        MonthsOfYear.August | MonthsOfYear.October |
                        MonthsOfYear.December
                }
            };
    }
}
