using System;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32.TaskScheduler;
using TaskScheduler;

namespace GarneVel.SystemUpdateAddin.ConfigScheduledTask
{
    /// <summary>
    /// Looks up the tasks the service created in the Windows task scheduler for the add-in's
    /// schedule subscriptions. Where no task scheduler answers, no task is found.
    /// </summary>
    public static class Tool_Schedule
    {
        public const string ScheduleTaskPath = @"\Evritra\Vantage\Schedule";
        public const string ScheduleWeeklyTaskName = "ZenviDex_WeeklyTask";

        // The Windows task scheduler; elsewhere there is none to ask.
        private static bool HasTaskScheduler => System.Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static bool IsExists(string taskName, string path)
        {
            if (!HasTaskScheduler)
            {
                return false;
            }
            try
            {
                using (var ts = new TaskService())
                {
                    return ts.GetFolder(path)?.Tasks.Exists(taskName) == true;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("IsExists " + path + "\\" + taskName + " failed: " + e.Message);
                return false;
            }
        }

        public static IRegisteredTaskCollection GetAllTasks(string scheduleTaskPath)
        {
            if (!HasTaskScheduler)
            {
                return null;
            }
            try
            {
                using (var ts = new TaskService())
                {
                    TaskFolder folder = ts.GetFolder(scheduleTaskPath);
                    return folder == null ? null : new RegisteredTaskCollection(folder.Tasks);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("GetAllTasks " + scheduleTaskPath + " failed: " + e.Message);
                return null;
            }
        }

        public static Task GetTask(string taskPath)
        {
            if (!HasTaskScheduler)
            {
                return null;
            }
            try
            {
                using (var ts = new TaskService())
                {
                    return ts.GetTask(taskPath);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("GetTask " + taskPath + " failed: " + e.Message);
                return null;
            }
        }
    }
}
