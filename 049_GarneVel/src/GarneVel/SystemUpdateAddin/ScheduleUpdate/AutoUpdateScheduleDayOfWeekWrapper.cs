/*
 * Holds one day of the week with two flags and a trigger time for the auto-update schedule.
 */
using System;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    public class AutoUpdateScheduleDayOfWeekWrapper
    {
        public bool IsAutoUpdateScheduleDayOfWeek;
        public bool IsMonthOrDayPolicyWasRunned;
        public DayOfWeek DayOfWeek;
        public DateTime AutoUpdateTriggerTime;
    }
}
