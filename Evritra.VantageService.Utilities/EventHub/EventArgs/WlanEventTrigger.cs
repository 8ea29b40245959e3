namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// What happened to the wireless connection; the callers name each step two ways.
    /// </summary>
    public enum WlanEventTrigger
    {
        Connected,
        Connect = Connected,
        Disconnected
    }
}
