/*
 * Serializable snapshot of one visible wireless network, copied by WlanInfoMonitor from the native
 * available-network record; JsonProperty names keep the native field spelling as the JSON keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarneVel.CoreAddin.ContractHandlers.WlanInfoContract.Config
{
    public class WlanAvailableNetwork
    {
        [JsonProperty("strProfileName")]
        public string StrProfileName { get; set; }

        [JsonProperty("ssid")]
        public string Ssid { get; set; }

        [JsonProperty("dot11BssType")]
        public byte Dot11BssType { get; set; }

        [JsonProperty("bNetworkConnectable")]
        public bool BNetworkConnectable { get; set; }

        [JsonProperty("wlanNotConnectableReason")]
        public uint WlanNotConnectableReason { get; set; }

        [JsonProperty("bMorePhyTypes")]
        public bool BMorePhyTypes { get; set; }

        [JsonProperty("dot11PhyTypes")]
        public uint[] Dot11PhyTypes { get; set; }

        [JsonProperty("uNumberOfPhyTypes")]
        public uint UNumberOfPhyTypes { get; set; }

        [JsonProperty("wlanSignalQuality")]
        public uint WlanSignalQuality { get; set; }

        [JsonProperty("bSecurityEnabled")]
        public bool BSecurityEnabled { get; set; }

        [JsonProperty("dot11DefaultAuthAlgorithm")]
        public uint Dot11DefaultAuthAlgorithm { get; set; }

        [JsonProperty("dot11DefaultCipherAlgorithm")]
        public uint Dot11DefaultCipherAlgorithm { get; set; }

        [JsonProperty("uNumberOfBssids")]
        public uint UNumberOfBssids { get; set; }

        [JsonProperty("dwFlags")]
        public uint DwFlags { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore a null list is left out of the JSON; it is null when the
        /// network has an empty SSID or its BSS query failed.
        /// </summary>
        [JsonProperty("bssEntries", NullValueHandling = NullValueHandling.Ignore)]
        public List<WlanBssEntry> BssEntries { get; set; }
    }
}
