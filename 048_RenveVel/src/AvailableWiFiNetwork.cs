using RenveVel.PayloadTypes;

namespace RenveVel
{
    /// <summary>
    /// One network found by the last scan.
    /// </summary>
    public class AvailableWiFiNetwork
    {
        public string Ssid { get; set; }

        public string InterfaceGuid { get; set; }

        public byte SignalBars { get; set; }

        public AuthenticationAlgorithm AuthenticationType { get; set; }

        public CipherAlgorithm EncryptionType { get; set; }
    }
}
