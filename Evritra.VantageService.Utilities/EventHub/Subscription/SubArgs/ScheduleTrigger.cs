using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    /// <summary>
    /// When a scheduled task runs, as a task scheduler XML definition; its first calendar trigger
    /// gives the kind, start time and days of month.
    /// </summary>
    public class ScheduleTrigger
    {
        public ScheduleTypes Type { get; set; }

        public DateTime TriggerTime { get; set; }

        public int[] DaysOfMonth { get; set; } = new int[0];

        public string TriggerXml { get; set; }

        public DaysOfWeek? DaysOfWeek { get; set; }

        /// <summary>
        /// For ON_DAYS_INTERVALS: the number of days between runs.
        /// </summary>
        public int DaysIntervals { get; set; }

        /// <summary>
        /// Every week on the given days, from the start time's time of day. The delay, end time and
        /// interval are the scheduler's options that callers leave unset.
        /// </summary>
        public static ScheduleTrigger CreateWeeklyTrigger(string startTime, string randomDelay, DaysOfWeek daysOfWeek, string endTime, string interval)
        {
            DateTime start = DateTime.Parse(startTime, CultureInfo.InvariantCulture);
            string days = string.Join("", Enumerable.Range(0, 7).Where(d => ((int)daysOfWeek & (1 << d)) != 0).Select(d => "<" + (DayOfWeek)d + " />"));
            var trigger = CreateXmlTrigger("<Triggers><CalendarTrigger><StartBoundary>" + start.ToString("s", CultureInfo.InvariantCulture)
                + "</StartBoundary><ScheduleByWeek><DaysOfWeek>" + days + "</DaysOfWeek><WeeksInterval>1</WeeksInterval></ScheduleByWeek></CalendarTrigger></Triggers>");
            trigger.DaysOfWeek = daysOfWeek;
            return trigger;
        }

        public static ScheduleTrigger CreateXmlTrigger(string xml)
        {
            var trigger = new ScheduleTrigger { TriggerXml = xml };
            XElement calendar = CalendarTriggers(xml).FirstOrDefault();
            if (calendar != null)
            {
                trigger.TriggerTime = DateTime.Parse(Child(calendar, "StartBoundary").Value, CultureInfo.InvariantCulture);
                trigger.Type = Child(calendar, "ScheduleByDay") != null ? ScheduleTypes.Daily
                    : Child(calendar, "ScheduleByWeek") != null ? ScheduleTypes.Weekly
                    : Child(calendar, "ScheduleByMonth") != null ? ScheduleTypes.Monthly
                    : ScheduleTypes.Once;
                trigger.DaysOfMonth = calendar.Descendants().Where(e => e.Name.LocalName == "Day").Select(e => (int)e).ToArray();
            }
            return trigger;
        }

        /// <summary>
        /// The first run after the given time, or DateTime.MinValue when none comes within a year.
        /// </summary>
        public DateTime NextRunAfter(DateTime now)
        {
            if (TriggerXml == null)
            {
                // A trigger given by its properties: every DaysIntervals days from TriggerTime.
                if (Type != ScheduleTypes.ON_DAYS_INTERVALS || DaysIntervals < 1)
                {
                    return TriggerTime > now ? TriggerTime : DateTime.MinValue;
                }
                long intervals = TriggerTime > now ? 0 : (long)Math.Floor((now - TriggerTime).TotalDays / DaysIntervals) + 1;
                return TriggerTime.AddDays(intervals * DaysIntervals);
            }
            return CalendarTriggers(TriggerXml).Select(calendar => NextRun(calendar, now))
                .Where(run => run != DateTime.MinValue).DefaultIfEmpty(DateTime.MinValue).Min();
        }

        internal static XElement Child(XElement element, string name) =>
            element.Elements().FirstOrDefault(e => e.Name.LocalName == name);

        private static IEnumerable<XElement> CalendarTriggers(string xml) =>
            XDocument.Parse(xml).Descendants().Where(e => e.Name.LocalName == "CalendarTrigger");

        private static DateTime NextRun(XElement calendar, DateTime now)
        {
            DateTime start = DateTime.Parse(Child(calendar, "StartBoundary").Value, CultureInfo.InvariantCulture);
            DateTime first = start.Date > now.Date ? start.Date : now.Date;
            for (DateTime day = first; day <= now.Date.AddYears(1); day = day.AddDays(1))
            {
                DateTime run = day + start.TimeOfDay;
                if (run >= start && run > now && RunsOn(calendar, start.Date, day))
                {
                    return run;
                }
            }
            return DateTime.MinValue;
        }

        private static bool RunsOn(XElement calendar, DateTime start, DateTime day)
        {
            int days = (day - start).Days;
            XElement byDay = Child(calendar, "ScheduleByDay");
            if (byDay != null)
            {
                return days % Interval(byDay, "DaysInterval") == 0;
            }
            XElement byWeek = Child(calendar, "ScheduleByWeek");
            if (byWeek != null)
            {
                return Names(byWeek, "DaysOfWeek").Contains(day.DayOfWeek.ToString()) && days / 7 % Interval(byWeek, "WeeksInterval") == 0;
            }
            XElement byMonth = Child(calendar, "ScheduleByMonth");
            if (byMonth != null)
            {
                return Child(byMonth, "DaysOfMonth").Elements().Any(d => (int)d == day.Day)
                    && Names(byMonth, "Months").Contains(CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(day.Month));
            }
            return day == start;
        }

        private static int Interval(XElement schedule, string name)
        {
            XElement interval = Child(schedule, name);
            return interval == null || string.IsNullOrEmpty(interval.Value) ? 1 : (int)interval;
        }

        private static string[] Names(XElement schedule, string name) =>
            Child(schedule, name)?.Elements().Select(e => e.Name.LocalName).ToArray() ?? new string[0];
    }
}
