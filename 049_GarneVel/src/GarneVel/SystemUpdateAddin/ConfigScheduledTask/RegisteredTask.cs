using System;
using TaskScheduler;

namespace GarneVel.SystemUpdateAddin.ConfigScheduledTask
{
    /// <summary>
    /// A task of the Windows task scheduler, as the COM IRegisteredTask the callers read.
    /// </summary>
    public class RegisteredTask : IRegisteredTask
    {
        private readonly Microsoft.Win32.TaskScheduler.Task _task;

        public RegisteredTask(Microsoft.Win32.TaskScheduler.Task task)
        {
            _task = task;
        }

        public string Name => _task.Name;

        public bool Enabled
        {
            get => _task.Enabled;
            set => _task.Enabled = value;
        }

        public DateTime NextRunTime => _task.NextRunTime;

        public DateTime LastRunTime => _task.LastRunTime;
    }
}
