namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// The power state changed.
    /// </summary>
    public class PowerEventArgs
    {
        public PowerTrigger Trigger { get; set; }
    }
}
