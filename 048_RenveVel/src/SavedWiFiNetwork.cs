/*
 * Serializable record of one saved Wi-Fi network: its SSID, a list of BSSIDs, last-connected time
 * as text, and Windows authentication and encryption types.
 */
using System.Collections.Generic;
using RenveVel.PayloadTypes;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace RenveVel
{
    public class SavedWiFiNetwork : Serialization<SavedWiFiNetwork>
    {
        public string Ssid { get; set; }
        public List<string> Bssid { get; set; }
        public string LastConnected { get; set; }

        public Windows.Networking.Connectivity.NetworkAuthenticationType AuthenticationType { get; set; }
        public Windows.Networking.Connectivity.NetworkEncryptionType EncryptionType { get; set; }
    }
}
