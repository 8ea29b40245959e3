using System;
using System.Linq;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;
using Microsoft.Win32.TaskScheduler;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    /// <summary>
    /// The automatic update task as the task scheduler holds it, read back as schedule data.
    /// </summary>
    public class TaskWrapper
    {
        private readonly Task _task;

        public TaskWrapper(Task task)
        {
            _task = task;
        }

        public string Name => _task.Name;

        public bool Enabled => _task.Enabled;

        public DateTime NextRunTime => _task.NextRunTime;

        public UpdateScheduleXMLData ToUpdateScheduleXMLData()
        {
            var data = new UpdateScheduleXMLData
            {
                ScheduleSwitchState = Enabled ? ScheduleSwitch.ON : ScheduleSwitch.OFF,
                RecommendedSwitchState = RecommendedSwitch.OFF,
                ScheduleFrequencyState = ScheduleFrequency.Weekly
            };
            var weekly = _task.Definition.Triggers.OfType<WeeklyTrigger>().FirstOrDefault();
            if (weekly != null)
            {
                data.DayOfWeekState = (DaysOfWeek)(int)weekly.DaysOfWeek;
                data.UTCTimeToCheck = weekly.StartBoundary.ToUniversalTime().ToString("HH:mm:ss");
            }
            else if (_task.Definition.Triggers.OfType<MonthlyDOWTrigger>().Any())
            {
                data.ScheduleFrequencyState = ScheduleFrequency.Monthly;
            }
            return data;
        }
    }
}
