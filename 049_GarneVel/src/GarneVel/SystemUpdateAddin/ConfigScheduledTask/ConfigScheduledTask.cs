using System;

namespace GarneVel.SystemUpdateAddin.ConfigScheduledTask
{
    /// <summary>
    /// Checks on tasks left by the plugin the add-in replaces.
    /// </summary>
    public static class ConfigScheduledTask
    {
        /// <summary>
        /// True when the task exists and has never run (the scheduler gives no last run time).
        /// </summary>
        public static bool PluginRunOnceTaskExistsAndNeverRan(string taskPath)
        {
            Microsoft.Win32.TaskScheduler.Task task = Tool_Schedule.GetTask(taskPath);
            return task != null && task.LastRunTime.Year < 2000;
        }
    }
}
