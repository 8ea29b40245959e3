namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A device arrived or was removed.
    /// </summary>
    public class DeviceChangeEventArgs
    {
    }
}
