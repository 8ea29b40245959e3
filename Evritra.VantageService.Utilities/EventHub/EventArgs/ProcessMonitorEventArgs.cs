namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A watched process started or ended: what happened and the app package family name.
    /// </summary>
    public class ProcessMonitorEventArgs
    {
        public ProcMonitorTrigger Trigger { get; set; }

        public string AppxPfn { get; set; }

        public string ProcessFullPath { get; set; }
    }
}
