/*
 * Declares builders for trigger XML. The daily, weekly and monthly methods each return an XElement
 * for a start time, and CreateXmlTrigger combines a list of these into a ScheduleTrigger. Weekly
 * defaults to all seven days and monthly to every month.
 */
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using NormeVik.Core.Enums;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace NormeVik.Engine.Interfaces
{
    public interface IScheduleScanTrigger
    {
        ScheduleTrigger CreateXmlTrigger(List<XElement> calendarTrigger, ScheduleType scheduleType = ScheduleType.Basic);

        XElement CreateDailyTrigger(DateTime triggerTime, short? daysIntervals = 1);

        XElement CreateWeeklyTrigger(DateTime triggerTime, short? weeksIntervals = 1, DaysOfWeek days = DaysOfWeek.Sunday | DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday | DaysOfWeek.Thursday | DaysOfWeek.Friday | DaysOfWeek.Saturday);

        XElement CreateMonthlyTrigger(DateTime triggerTime, int[] days, MonthsOfYear months = MonthsOfYear.Every);
    }
}
