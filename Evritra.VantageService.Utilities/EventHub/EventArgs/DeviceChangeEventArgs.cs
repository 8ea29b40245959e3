namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A device arrived or was removed.
    /// </summary>
    public class DeviceChangeEventArgs
    {
        public enum DeviceChangeType
        {
            Arrival,
            Removal
        }

        public string DeviceName { get; set; }

        /// <summary>
        /// The device interface class of the device.
        /// </summary>
        public System.Guid DeviceGuid { get; set; }

        public DeviceChangeType Trigger { get; set; }
    }
}
