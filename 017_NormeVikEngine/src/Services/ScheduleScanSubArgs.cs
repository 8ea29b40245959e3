/*
 * Turns a scan-schedule request and a JSON payload into a ScheduleSubArgs holding one
 * task-scheduler subscription. GenerateScheduleEvent stores the request, then
 * GenerateScheduleTriggers picks a builder by the request's interval frequency. That builder
 * validates and deserializes the payload into a week or month request, works out a first execution
 * time and asks the trigger collaborator for XML trigger elements, which come back wrapped as a
 * ScheduleTrigger. "Now" always comes from the date-time wrapper, so a fake wrapper controls every
 * computed date.
 */
namespace NormeVik.Engine.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Core.Constants;
    using Core.DataTypes;
    using Core.Enums;
    using Core.Utils;
    using Core.Wrapper;
    using Core.Wrapper.Interfaces;
    using Interfaces;
    using Utils;
    using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
    using Evritra.VantageService.Utilities.SerializeUtil;

    /// <summary>
    /// Builds task-scheduler subscriptions for scan schedules. The request and collaborators are
    /// held in static fields, so the last constructor call decides the collaborators every instance
    /// uses; the request is kept per thread for the duration of a GenerateScheduleEvent call.
    /// </summary>
    public class ScheduleScanSubArgs : IScheduleScanSubArgs
    {
        private static IScheduleScanTrigger _scheduleScanTrigger;

        private static IDateTimeWrapper _dateTimeWrapper;

        [ThreadStatic]
        private static CreateScheduleScanRequest _createScheduleScanRequest;

        /// <summary>
        /// Wires the concrete wrapper and trigger builder into the static fields.
        /// </summary>
        public ScheduleScanSubArgs()
            : this(new DateTimeWrapper(), new ScheduleScanTrigger())
        {
        }

        public ScheduleScanSubArgs(IDateTimeWrapper dateTimeWrapper, IScheduleScanTrigger scheduleScanTrigger)
        {
            _scheduleScanTrigger = scheduleScanTrigger;
            _dateTimeWrapper = dateTimeWrapper;
        }

        /// <summary>
        /// Generate schedule event
        /// </summary>
        /// <param name="createScheduleScanRequest">CreateScheduleScanRequest object</param>
        /// <param name="payload">Payload json string</param>
        /// <returns>ScheduleSubArgs object</returns>
        public ScheduleSubArgs GenerateScheduleEvent(CreateScheduleScanRequest createScheduleScanRequest, string payload)
        {
            var scheduleSubArgs = new ScheduleSubArgs();
            // Must be assigned before GenerateScheduleTriggers runs, because the trigger builders
            // read IntervalFrequency from this field rather than from a parameter; the value stays
            // set on this thread after the call returns.
            _createScheduleScanRequest = createScheduleScanRequest;

            scheduleSubArgs.Schedules = new ScheduleSubscription[]
            {
                new ScheduleSubscription
                {
                    TaskName = _createScheduleScanRequest.ScheduleType.ToTaskSchedulerName(),
                    Triggers = GenerateScheduleTriggers(payload)
                }
            };

            return scheduleSubArgs;
        }

        private static ScheduleTrigger[] GenerateScheduleTriggers(string payload)
        {
            var scheduleTriggers = new List<ScheduleTrigger>();

            // Each action closes over scheduleTriggers, so the one action invoked below appends
            // exactly one trigger. Daily and Weekly payloads are read as week requests, Monthly
            // and Quarterly payloads as month requests, and validation runs before
            // deserialization.
            var scheduleTriggerActions = new Dictionary<ScheduleScanIntervalFrequency, Action<string>>
            {
                {
                    ScheduleScanIntervalFrequency.Daily, (payloadJson) =>
                    {
                        PayloadValidation.ThrowIfNotValid<ScheduleScanWeekRequest>(payloadJson, true);

                        var weeklyRequest = Serialization<ScheduleScanWeekRequest>.FromJson(payloadJson);

                        scheduleTriggers.Add(GenerateDailyTriggers(weeklyRequest));
                    }
                },
                {
                    ScheduleScanIntervalFrequency.Weekly, (payloadJson) =>
                    {
                        PayloadValidation.ThrowIfNotValid<ScheduleScanWeekRequest>(payloadJson, true);

                        var weeklyRequest = Serialization<ScheduleScanWeekRequest>.FromJson(payloadJson);

                        scheduleTriggers.Add(GenerateWeeklyTriggers(weeklyRequest));
                    }
                },
                {
                    ScheduleScanIntervalFrequency.Monthly, (payloadJson) =>
                    {
                        PayloadValidation.ThrowIfNotValid<ScheduleScanMonthRequest>(payloadJson, true);

                        var monthlyRequest = Serialization<ScheduleScanMonthRequest>.FromJson(payloadJson);

                        scheduleTriggers.Add(GenerateMonthlyTriggers(monthlyRequest));
                    }
                },
                {
                    ScheduleScanIntervalFrequency.Quarterly, (payloadJson) =>
                    {
                        PayloadValidation.ThrowIfNotValid<ScheduleScanMonthRequest>(payloadJson, true);

                        var quarterlyRequest = Serialization<ScheduleScanMonthRequest>.FromJson(payloadJson);

                        scheduleTriggers.Add(GenerateQuarterlyTriggers(quarterlyRequest));
                    }
                },
            };

            // A frequency with no entry in the map throws KeyNotFoundException here, before any
            // trigger is built.
            scheduleTriggerActions[_createScheduleScanRequest.IntervalFrequency].Invoke(payload);

            return scheduleTriggers.ToArray();
        }

        private static ScheduleTrigger GenerateDailyTriggers(ScheduleScanWeekRequest scheduleScanDailyRequest)
        {
            // The daily start is still moved forward to the requested weekday, so a daily
            // schedule's first run lands on that day.
            var executionTime = CalculateFirstExecution(
                scheduleScanDailyRequest.ExecutionTime,
                scheduleScanDailyRequest.PeriodOfDay,
                scheduleScanDailyRequest.DayOfWeek);

            var xElementDailyTrigger = _scheduleScanTrigger.CreateDailyTrigger(executionTime, 1);

            return _scheduleScanTrigger.CreateXmlTrigger(
                new List<XElement> { xElementDailyTrigger },
                scheduleScanDailyRequest.ScheduleType);
        }

        private static ScheduleTrigger GenerateWeeklyTriggers(ScheduleScanWeekRequest scheduleScanWeeklyRequest)
        {
            // Throws KeyNotFoundException if the request's weekday has no entry in the map.
            var day = ScheduleScanConstants.ScheduleScanDaysOfWeekToDaysOfWeekMap[scheduleScanWeeklyRequest.DayOfWeek];
            var executionTime = CalculateFirstExecution(
                scheduleScanWeeklyRequest.ExecutionTime,
                scheduleScanWeeklyRequest.PeriodOfDay,
                scheduleScanWeeklyRequest.DayOfWeek);

            var xElementWeeklyTrigger = _scheduleScanTrigger.CreateWeeklyTrigger(executionTime, 1, day);

            return _scheduleScanTrigger.CreateXmlTrigger(
                new List<XElement> { xElementWeeklyTrigger },
                scheduleScanWeeklyRequest.ScheduleType);
        }

        private static ScheduleTrigger GenerateMonthlyTriggers(ScheduleScanMonthRequest request)
        {
            var now = _dateTimeWrapper.Now;

            var dayOfMonth = request.DayOfMonth;

            var time = $"{request.ExecutionTime} {request.PeriodOfDay}";

            var triggers = new List<XElement>();

            // A MonthOfYear value of 13 is replaced by the current month from the wrapper.
            var monthNumber = (int)request.MonthOfYear;

            if (monthNumber == 13)
            {
                monthNumber = _dateTimeWrapper.Now.Month;
            }

            // Days 1 to 28 exist in every month, so one trigger covering all months is enough.
            if (dayOfMonth <= 28)
            {
                AddTrigger(triggers, now.Year, monthNumber, dayOfMonth, time, MonthsOfYear.AllMonths);
                return _scheduleScanTrigger.CreateXmlTrigger(triggers, request.ScheduleType);
            }

            // For day 29, 30 or 31, each LastDayOfMonths entry whose key is below the requested
            // day adds a trigger on that key day, for the months in the entry's value.
            var commonDays = ScheduleScanConstants.LastDayOfMonths.Where(day => day.Key < dayOfMonth).ToList();
            foreach (var day in commonDays)
            {
                AddTrigger(triggers, now.Year, monthNumber, day.Key, time, day.Value);
            }

            // Day 31 takes its month set from LastDayOfMonths, which throws if 31 is not a key.
            // Days 29 and 30 fire in every month except February, so a request for day 30 gets a
            // day-30 trigger plus the shorter-month triggers added above.
            var lastMonthsOfYear = dayOfMonth == 31
                ? ScheduleScanConstants.LastDayOfMonths[dayOfMonth]
                : MonthsOfYear.AllMonthsExceptFeb;
            AddTrigger(triggers, now.Year, monthNumber, dayOfMonth, time, lastMonthsOfYear);

            return _scheduleScanTrigger.CreateXmlTrigger(triggers, request.ScheduleType);
        }

        private static ScheduleTrigger GenerateQuarterlyTriggers(ScheduleScanMonthRequest scheduleScanQuarterlyRequest)
        {
            var monthNumber = (int)scheduleScanQuarterlyRequest.MonthOfYear;

            if (monthNumber == 13)
            {
                monthNumber = _dateTimeWrapper.Now.Month;
            }

            var parsedMonth = monthNumber.ToString("D2");
            var parsedTime = $"{scheduleScanQuarterlyRequest.ExecutionTime} {scheduleScanQuarterlyRequest.PeriodOfDay}";
            // The day is clamped to the length of the chosen month in the current year, so day 31
            // with month 4 starts on April 30. The trigger below still receives the unclamped day.
            // ExecutionTime must be two-digit hours and minutes that parse with PeriodOfDay as an
            // AM/PM designator; otherwise FormatException.
            var executionTime = DateTime.ParseExact(
                $"{_dateTimeWrapper.Now.Year}-{parsedMonth}-{Math.Min(scheduleScanQuarterlyRequest.DayOfMonth, DateTime.DaysInMonth(_dateTimeWrapper.Now.Year, monthNumber))} {parsedTime}",
                "yyyy-M-d hh:mm tt",
                System.Globalization.CultureInfo.InvariantCulture);

            // ORs together the flags of the start month and the months one, two and three quarters
            // later, wrapping modulo the year. If the constants are 4, 3 and 12, month 11 yields
            // 11, 2, 5 and 8, and month 12 gives remainder 0, which the check below maps back to
            // 12.
            var monthYear = Enumerable.Range(0, ScheduleScanConstants.QUARTERS_IN_A_YEAR).Aggregate((MonthsOfYear)0, (accumulate, index) =>
            {
                var month = (monthNumber + ScheduleScanConstants.MONTHS_IN_A_QUARTER * index) % ScheduleScanConstants.MONTHS_IN_A_YEAR;
                if (month == 0)
                {
                    month = ScheduleScanConstants.MONTHS_IN_A_YEAR;
                }

                return accumulate | ScheduleScanConstants.ScheduleScanMonthsOfYearToMonthsOfYearMap[(ScheduleScanMonthsOfYear)month];
            });

            var xElementQuarterlyTrigger = _scheduleScanTrigger.CreateMonthlyTrigger(
                executionTime,
                new[] { scheduleScanQuarterlyRequest.DayOfMonth },
                monthYear);

            return _scheduleScanTrigger.CreateXmlTrigger(
                new List<XElement> { xElementQuarterlyTrigger },
                scheduleScanQuarterlyRequest.ScheduleType);
        }

        /// <summary>
        /// Builds the start date from the parts and appends one monthly trigger that fires on that
        /// single day in the given months.
        /// </summary>
        private static void AddTrigger(
            List<XElement> triggers,
            int year,
            int month,
            int day,
            string time,
            MonthsOfYear months)
        {
            var executionTime = CustomDateTime.Create(year, month, day, time);
            triggers.Add(_scheduleScanTrigger.CreateMonthlyTrigger(executionTime, new[] { day }, months));
        }

        /// <summary>
        /// Parses the clock time, applies it to today's date with seconds at zero, then moves
        /// forward to the requested weekday.
        /// </summary>
        private static DateTime CalculateFirstExecution(string time, ScheduleScanTimeOfDay periodOfDay, ScheduleScanDaysOfWeek dayOfWeek)
        {
            var nowDateTime = _dateTimeWrapper.Now;
            var timeAndPeriodOfDay = DateTime.ParseExact(
                $"{time} {periodOfDay}",
                "hh:mm tt",
                System.Globalization.CultureInfo.InvariantCulture);
            var scheduleDateTime = new DateTime(nowDateTime.Year, nowDateTime.Month, nowDateTime.Day, timeAndPeriodOfDay.Hour, timeAndPeriodOfDay.Minute, timeAndPeriodOfDay.Second);
            // Counts days ahead from 0 to 6 by comparing the enum's integer value with
            // System.DayOfWeek's, where Sunday is 0. From Wednesday (3) to Monday (1) gives (1 - 3
            // + 7) % 7 = 5. A count of 0 keeps today even when the time has already passed.
            var count = ((int)dayOfWeek - (int)scheduleDateTime.DayOfWeek + 7) % 7;
            return scheduleDateTime.AddDays(count);
        }
    }
}
