using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    /// <summary>
    /// The update schedule of the consumer app: no group policy, so the weekly schedule is only
    /// recreated when it is missing.
    /// </summary>
    public class ScheduleUpdateConsumerAgent : ScheduleUpdateBaseAgent
    {
        public ScheduleUpdateConsumerAgent(ITool_ScheduleWrapper tool_Schedule, IFileWrapper file, IScheduleUpdateXMLReader scheduleUpdateXMLReader, IConfigScheduleTaskSubscription configScheduleTaskSubscription, IScheduleUpdateActiveHours scheduleUpdateActiveHours)
            : base(tool_Schedule, file, scheduleUpdateXMLReader, configScheduleTaskSubscription, scheduleUpdateActiveHours)
        {
        }

        protected override AutoUpdateScheduleDayOfWeekWrapper AutoUpdateScheduleDayOfWeekTask()
        {
            return new AutoUpdateScheduleDayOfWeekWrapper();
        }

        protected override bool NeedRecreate(out bool groupPolicyUpdated)
        {
            groupPolicyUpdated = false;
            return false;
        }

        protected override bool UpdateTaskScheduleForOldPolicy()
        {
            return false;
        }

        protected override bool IsExistsMonthOrDayPolicy()
        {
            return false;
        }
    }
}
