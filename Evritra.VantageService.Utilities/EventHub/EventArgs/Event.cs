namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A custom event raised by an add-in or the host.
    /// </summary>
    public class Event
    {
    }
}
