namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// The network connection changed.
    /// </summary>
    public class NetworkChangeEventArgs
    {
        /// <summary>
        /// Whether the machine is connected now; null where the service can't tell.
        /// </summary>
        public bool? IsConnected { get; set; }
    }
}
