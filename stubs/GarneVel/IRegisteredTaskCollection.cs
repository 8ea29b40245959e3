// Stand-in for the Windows Task Scheduler 2.0 COM interface IRegisteredTaskCollection
// (taskschd.dll, "TaskScheduler" interop namespace), which is Windows-only. Only the members the
// System Update add-in (049_GarneVel) calls.
namespace TaskScheduler
{
    public interface IRegisteredTaskCollection
    {
        int Count { get; }

        // 1-based, as the COM collection.
        IRegisteredTask this[object index] { get; }
    }
}
