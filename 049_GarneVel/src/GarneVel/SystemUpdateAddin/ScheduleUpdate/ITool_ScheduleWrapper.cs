/*
 * Reads Task Scheduler entries: existence by name and path, all tasks under a path, and the
 * auto-update task.
 */
using TaskScheduler;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    public interface ITool_ScheduleWrapper
    {
        bool IsExists(string taskName, string path);

        IRegisteredTaskCollection GetAllTasks(string scheduleTaskPath);

        IRegisteredTask GetAutoUpdateTaskSchedule();

        TaskWrapper GetAutoUpdateTask();
    }
}
