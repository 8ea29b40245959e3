using System;
using System.Linq;
using System.Xml.Linq;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Enums;
using NormeVik.Engine.Services;
using Newtonsoft.Json;
using Xunit;

namespace Tests.NormeVikEngine
{
    public class ScheduleSubArgsTests
    {
        private static ScheduleTrigger Generate(DateTime now, CreateScheduleScanRequest request)
        {
            var clock = new ScheduleTriggerTests.FixedClock { Now = now };
            var subArgs = new ScheduleScanSubArgs(clock, ScheduleTriggerTests.Trigger(now));
            ScheduleSubArgs args = subArgs.GenerateScheduleEvent(request, JsonConvert.SerializeObject(request));
            Assert.Equal(request.ScheduleType.ToTaskSchedulerName(), args.Schedules.Single().TaskName);
            return args.Schedules.Single().Triggers.Single();
        }

        private static XElement[] Calendars(ScheduleTrigger trigger) =>
            XDocument.Parse(trigger.TriggerXml).Descendants().Where(e => e.Name.LocalName == "CalendarTrigger").ToArray();

        private static string[] Names(XElement calendar, string list) =>
            calendar.Descendants().Single(e => e.Name.LocalName == list).Elements().Select(e => e.Name.LocalName).ToArray();

        [Fact]
        public void WeeklyScheduleFirstRunsOnTheNextRequestedWeekday()
        {
            // Friday 7 March 2025; the scan is asked for Mondays at 09:30 PM.
            var trigger = Generate(new DateTime(2025, 3, 7, 10, 0, 0), new ScheduleScanWeekRequest
            {
                ScheduleType = ScheduleType.Basic,
                IntervalFrequency = ScheduleScanIntervalFrequency.Weekly,
                DayOfWeek = ScheduleScanDaysOfWeek.Monday,
                PeriodOfDay = ScheduleScanTimeOfDay.PM,
                ExecutionTime = "09:30"
            });

            Assert.Equal(new DateTime(2025, 3, 10, 21, 30, 0), trigger.TriggerTime);
            Assert.Equal(new[] { "Monday" }, Names(Calendars(trigger).Single(), "DaysOfWeek"));
        }

        [Fact]
        public void QuarterlyScheduleStepsThreeMonthsAndWrapsTheYear()
        {
            var trigger = Generate(new DateTime(2025, 3, 7), new ScheduleScanMonthRequest
            {
                ScheduleType = ScheduleType.Basic,
                IntervalFrequency = ScheduleScanIntervalFrequency.Quarterly,
                DayOfMonth = 15,
                MonthOfYear = ScheduleScanMonthsOfYear.November,
                PeriodOfDay = ScheduleScanTimeOfDay.AM,
                ExecutionTime = "08:00"
            });

            Assert.Equal(new[] { "February", "May", "August", "November" }, Names(Calendars(trigger).Single(), "Months"));
            Assert.Equal(new DateTime(2025, 11, 15, 8, 0, 0), trigger.TriggerTime);
        }

        [Fact]
        public void QuarterlyScheduleOnThe31stStartsOnTheLastDayOfAShorterMonth()
        {
            // November has 30 days: the first run is on the 30th, not a failure to parse 31 November.
            var trigger = Generate(new DateTime(2025, 3, 7), new ScheduleScanMonthRequest
            {
                ScheduleType = ScheduleType.Basic,
                IntervalFrequency = ScheduleScanIntervalFrequency.Quarterly,
                DayOfMonth = 31,
                MonthOfYear = ScheduleScanMonthsOfYear.November,
                PeriodOfDay = ScheduleScanTimeOfDay.AM,
                ExecutionTime = "08:00"
            });

            Assert.Equal(new DateTime(2025, 11, 30, 8, 0, 0), trigger.TriggerTime);
        }

        [Fact]
        public void MonthlyScheduleOnThe31stFallsBackToEachShorterMonthsLastDay()
        {
            var trigger = Generate(new DateTime(2025, 1, 10), new ScheduleScanMonthRequest
            {
                ScheduleType = ScheduleType.Basic,
                IntervalFrequency = ScheduleScanIntervalFrequency.Monthly,
                DayOfMonth = 31,
                MonthOfYear = ScheduleScanMonthsOfYear.Everymonth,
                PeriodOfDay = ScheduleScanTimeOfDay.PM,
                ExecutionTime = "01:00"
            });

            XElement[] calendars = Calendars(trigger);
            Assert.Equal(new[] { "28", "30", "31" }, calendars.Select(c => c.Descendants().Single(e => e.Name.LocalName == "Day").Value));
            Assert.Equal(new[] { "February" }, Names(calendars[0], "Months"));
            Assert.Equal(new DateTime(2025, 2, 28, 13, 0, 0), trigger.NextRunAfter(new DateTime(2025, 2, 1)));
            Assert.Equal(new DateTime(2025, 4, 30, 13, 0, 0), trigger.NextRunAfter(new DateTime(2025, 4, 1)));
        }
    }
}
