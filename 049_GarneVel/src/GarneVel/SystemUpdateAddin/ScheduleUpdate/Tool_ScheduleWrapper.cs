using GarneVel.SystemUpdateAddin.ConfigScheduledTask;
using TaskScheduler;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    /// <summary>
    /// ITool_ScheduleWrapper over the task scheduler lookups.
    /// </summary>
    public class Tool_ScheduleWrapper : ITool_ScheduleWrapper
    {
        public bool IsExists(string taskName, string path) => Tool_Schedule.IsExists(taskName, path);

        public IRegisteredTaskCollection GetAllTasks(string scheduleTaskPath) => Tool_Schedule.GetAllTasks(scheduleTaskPath);

        public IRegisteredTask GetAutoUpdateTaskSchedule()
        {
            var task = Tool_Schedule.GetTask(Tool_Schedule.ScheduleTaskPath + "\\" + Tool_Schedule.ScheduleWeeklyTaskName);
            return task == null ? null : new RegisteredTask(task);
        }

        public TaskWrapper GetAutoUpdateTask()
        {
            var task = Tool_Schedule.GetTask(Tool_Schedule.ScheduleTaskPath + "\\" + Tool_Schedule.ScheduleWeeklyTaskName);
            return task == null ? null : new TaskWrapper(task);
        }
    }
}
