using System.Management;

namespace Rendavan.Util
{
    /// <summary>
    /// Stores a set of read-only properties for storing the USB physical device ID, and PNP device ID attributes on a USB device.
    /// </summary>

    public class USBDeviceInfo
    {
        /// <summary>
        /// Both values are stored exactly as passed, with no null or empty checks.
        /// </summary>
        public USBDeviceInfo(string deviceID, string pnpDeviceID)
        {
            this.DeviceID = deviceID;
            this.PnpDeviceID = pnpDeviceID;
        }
        /// <summary>
        /// Private setters mean only the constructor assigns these IDs, so they stay fixed after
        /// creation.
        /// </summary>
        public string DeviceID { get; private set; }
        public string PnpDeviceID { get; private set; }
    }

    

}
