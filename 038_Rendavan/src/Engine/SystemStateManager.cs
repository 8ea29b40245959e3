using System;
using System.Diagnostics;
using System.IO;
using Rendavan.Environment;

namespace Rendavan.Engine
{
    /// <summary>
    /// Tells whether the machine has been started again since the update task list was last saved
    /// (the install that asked for a reboot saves it).
    /// </summary>
    public static class SystemStateManager
    {
        public static string TaskListPath = EnvironmentManager.GetAppDataFolder() + "session\\UpdateTaskList.xml";

        /// <summary>
        /// When the system last started.
        /// </summary>
        public static DateTime BootTime
        {
            get { return DateTime.Now - TimeSpan.FromSeconds((double)Stopwatch.GetTimestamp() / Stopwatch.Frequency); }
        }

        public static bool IsSystemRestarted()
        {
            if (!File.Exists(TaskListPath))
            {
                return false;
            }
            return File.GetLastWriteTime(TaskListPath) < BootTime;
        }
    }
}
