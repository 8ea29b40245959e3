namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// The network connection changed.
    /// </summary>
    public class NetworkChangeEventArgs
    {
    }
}
