namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A watched process started or stopped.
    /// </summary>
    public class ProcessMonitorEventArgs
    {
    }
}
