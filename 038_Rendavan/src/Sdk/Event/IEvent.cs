namespace Rendavan.Sdk.Event
{
    /// <summary>
    /// Progress event of a process: its progress value and the names of the process and of its group.
    /// </summary>
    public interface IEvent
    {
        int Progress { get; set; }

        string ProcessName { get; set; }

        string GroupProcessName { get; set; }
    }
}
