using Newtonsoft.Json;

namespace GarneVel.CoreAddin.ContractHandlers.WlanInfoContract.Config
{
    /// <summary>
    /// One access point (BSS) as the native WLAN BSS entry gives it, with its raw information
    /// elements.
    /// </summary>
    public class WlanBssEntry
    {
        [JsonProperty("uPhyId")]
        public uint UPhyId { get; set; }

        [JsonProperty("ucDot11MacAddress")]
        public string UcDot11MacAddress { get; set; }

        [JsonProperty("dot11BssType")]
        public byte Dot11BssType { get; set; }

        [JsonProperty("dot11BssPhyType")]
        public uint Dot11BssPhyType { get; set; }

        [JsonProperty("lRssi")]
        public int LRssi { get; set; }

        [JsonProperty("uLinkQuality")]
        public uint ULinkQuality { get; set; }

        [JsonProperty("bInRegDomain")]
        public bool BInRegDomain { get; set; }

        [JsonProperty("usBeaconPeriod")]
        public ushort UsBeaconPeriod { get; set; }

        [JsonProperty("ullTimestamp")]
        public ulong UllTimestamp { get; set; }

        [JsonProperty("ullHostTimestamp")]
        public ulong UllHostTimestamp { get; set; }

        [JsonProperty("usCapabilityInformation")]
        public ushort UsCapabilityInformation { get; set; }

        [JsonProperty("ulChCenterFrequency")]
        public uint UlChCenterFrequency { get; set; }

        [JsonProperty("wlanRateSet")]
        public ushort[] WlanRateSet { get; set; }

        [JsonProperty("informationElements")]
        public byte[] InformationElements { get; set; }
    }
}
