using System;
using System.Linq;
using Evritra.VantageService.Utilities.RegistryUtil;
using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    /// <summary>
    /// The update schedule of the commercial app: the group policies choose the day and time, and
    /// a change of policy since the last run recreates the task.
    /// </summary>
    public class ScheduleUpdateCommercialAgent : ScheduleUpdateBaseAgent
    {
        public const string SchedulerKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\SystemUpdateAddin\scheduler";
        public const string PolicySnapshotValue = "PolicySnapshot";

        private readonly IRegistryQuery _Registry;
        private readonly IADPolicyAgentWrapper _ADPolicyAgentWrapper;

        public ScheduleUpdateCommercialAgent(ITool_ScheduleWrapper tool_Schedule, IFileWrapper file, IScheduleUpdateXMLReader scheduleUpdateXMLReader, IConfigScheduleTaskSubscription configScheduleTaskSubscription, IScheduleUpdateActiveHours scheduleUpdateActiveHours, IRegistryQuery registry, IADPolicyAgentWrapper aDPolicyAgentWrapper)
            : base(tool_Schedule, file, scheduleUpdateXMLReader, configScheduleTaskSubscription, scheduleUpdateActiveHours)
        {
            _Registry = registry;
            _ADPolicyAgentWrapper = aDPolicyAgentWrapper;
        }

        /// <summary>
        /// The day-of-week policy (0 Sunday ... 6 Saturday) with its trigger time.
        /// </summary>
        protected override AutoUpdateScheduleDayOfWeekWrapper AutoUpdateScheduleDayOfWeekTask()
        {
            int day = _ADPolicyAgentWrapper.IsAutoUpdateScheduleDayOfWeek;
            var wrapper = new AutoUpdateScheduleDayOfWeekWrapper
            {
                IsAutoUpdateScheduleDayOfWeek = day >= 0 && day <= 6,
                IsMonthOrDayPolicyWasRunned = IsExistsMonthOrDayPolicy(),
                AutoUpdateTriggerTime = _ADPolicyAgentWrapper.AutoUpdateTriggerTime
            };
            if (wrapper.IsAutoUpdateScheduleDayOfWeek)
            {
                wrapper.DayOfWeek = (DayOfWeek)day;
            }
            return wrapper;
        }

        /// <summary>
        /// True when the schedule policies differ from those recorded at the last run (and records them).
        /// </summary>
        protected override bool NeedRecreate(out bool groupPolicyUpdated)
        {
            string snapshot = string.Join(";", _ADPolicyAgentWrapper.IsAutoUpdateEnabled, _ADPolicyAgentWrapper.IsAutoUpdateScheduleDayOfWeek,
                _ADPolicyAgentWrapper.AutoUpdateTriggerTime.ToString("s"), _ADPolicyAgentWrapper.MonthlyUpdateEnabled,
                _ADPolicyAgentWrapper.AutoUpdateScheduleMonthsOfYear, string.Join(",", _ADPolicyAgentWrapper.AutoUpdateScheduleDaysOfMonths),
                _ADPolicyAgentWrapper.AutoUpdateScheduleWeeksOfMonth, _ADPolicyAgentWrapper.AutoUpdateScheduleDaysOfWeek);
            string recorded = _Registry.QueryValue(SchedulerKey, PolicySnapshotValue);
            groupPolicyUpdated = recorded != snapshot;
            if (groupPolicyUpdated)
            {
                _Registry.WriteValue(SchedulerKey, PolicySnapshotValue, snapshot);
            }
            return groupPolicyUpdated;
        }

        protected override bool UpdateTaskScheduleForOldPolicy()
        {
            return _ADPolicyAgentWrapper.IsAutoUpdateScheduleDayOfWeek >= 0 || _ADPolicyAgentWrapper.AutoUpdateTriggerTime != DateTime.MinValue;
        }

        protected override bool IsExistsMonthOrDayPolicy()
        {
            return _ADPolicyAgentWrapper.MonthlyUpdateEnabled || _ADPolicyAgentWrapper.AutoUpdateScheduleMonthsOfYear.HasValue
                || _ADPolicyAgentWrapper.AutoUpdateScheduleDaysOfMonths.Any() || _ADPolicyAgentWrapper.AutoUpdateScheduleWeeksOfMonth.HasValue;
        }
    }
}
