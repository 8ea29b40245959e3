using Newtonsoft.Json;

namespace GarneVel.CoreAddin.ContractHandlers.WlanInfoContract.Config
{
    /// <summary>
    /// The adapter's current connection, named after the native WLAN connection attributes.
    /// </summary>
    public class WlanConnectionInfo
    {
        [JsonProperty("bOneXEnabled")]
        public bool BOneXEnabled { get; set; }

        [JsonProperty("strProfileName")]
        public string StrProfileName { get; set; }

        [JsonProperty("ssid")]
        public string Ssid { get; set; }

        [JsonProperty("bSecurityEnabled")]
        public bool BSecurityEnabled { get; set; }

        [JsonProperty("dot11AuthAlgorithm")]
        public uint Dot11AuthAlgorithm { get; set; }

        [JsonProperty("dot11CipherAlgorithm")]
        public uint Dot11CipherAlgorithm { get; set; }

        [JsonProperty("dot11BssType")]
        public byte Dot11BssType { get; set; }

        [JsonProperty("ucDot11MacAddress")]
        public string UcDot11MacAddress { get; set; }

        [JsonProperty("dot11BssPhyType")]
        public uint Dot11BssPhyType { get; set; }

        [JsonProperty("uDot11PhyIndex")]
        public uint UDot11PhyIndex { get; set; }

        [JsonProperty("wlanSignalQuality")]
        public uint WlanSignalQuality { get; set; }

        [JsonProperty("ulRxRate")]
        public uint UlRxRate { get; set; }

        [JsonProperty("ulTxRate")]
        public uint TxRate { get; set; }
    }
}
