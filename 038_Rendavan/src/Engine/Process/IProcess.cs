using Rendavan.Sdk.Event;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// One step of a Task: the task sets its session, then runs PreProcess, Start and PostProcess,
    /// and reads its progress; it may cancel or pause it.
    /// </summary>
    public interface IProcess
    {
        Session session { get; set; }

        IEvent progress { get; }

        string processName { get; }

        string GroupProcessName { get; }

        void PreProcess();

        void PostProcess();

        void Start();

        void Cancel();

        bool Pause(bool bPause);
    }
}
