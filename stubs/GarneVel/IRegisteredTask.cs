// Stand-in for the Windows Task Scheduler 2.0 COM interface IRegisteredTask (taskschd.dll,
// imported as the "TaskScheduler" interop namespace), which is Windows-only. Only the members the
// System Update add-in (049_GarneVel) calls.
using System;

namespace TaskScheduler
{
    public interface IRegisteredTask
    {
        string Name { get; }

        bool Enabled { get; set; }

        DateTime NextRunTime { get; }
        DateTime LastRunTime { get; }
    }
}
