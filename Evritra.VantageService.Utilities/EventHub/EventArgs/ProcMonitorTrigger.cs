namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// What happened to a watched process.
    /// </summary>
    public enum ProcMonitorTrigger
    {
        Start,
        Stop,
        Exit
    }
}
