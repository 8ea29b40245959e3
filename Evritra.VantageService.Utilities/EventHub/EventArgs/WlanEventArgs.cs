namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A WLAN connection changed.
    /// </summary>
    public class WlanEventArgs
    {
        public WlanEventTrigger Trigger { get; set; }
    }
}
