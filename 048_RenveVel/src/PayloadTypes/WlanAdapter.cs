using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RenveVel.Utilities;

namespace RenveVel.PayloadTypes
{
    /// <summary>
    /// One wireless adapter as given in the JSON payload. Names follow the native WLAN API fields.
    /// </summary>
    public class WlanAdapter
    {
        #region RawData

        /// <summary>
        /// A textual description for the adapter.
        /// </summary>
        [JsonProperty("InterfaceDesc")]
        public string InterfaceDesc { get; set; }

        /// <summary>
        /// The GUID that represents the WLAN interface. 
        /// </summary>
        [JsonProperty("InterfaceGuid")]
        public Guid Id { get; set; }

        [JsonProperty("InterfaceState")]
        public InterfaceState State { get; set; }

        [JsonProperty("ConnectionInfo")]
        public WlanConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// Null when the key is missing from the payload.
        /// </summary>
        [JsonProperty("AvailableNetworks")]
        public List<WlanNetwork> AvailableNetworks { get; set; }

        #endregion
    }

    public class WlanConnectionInfo
    {
        #region RawData

        /// <summary>
        /// Boolean value that indicate whether the 802.1X authentication should be performed for this connection.
        /// </summary>
        [JsonProperty("bOneXEnabled")]
        public bool BOneXEnabled;

        /// <summary>
        /// The profile name associated with the network. 
        /// </summary>
        [JsonProperty("strProfileName")]
        public string StrProfileName { get; set; }

        [JsonProperty("ssid")]
        public string Ssid { get; set; }

        /// <summary>
        /// Boolean value that indicates whether security is enabled for this connection.
        /// </summary>
        [JsonProperty("bSecurityEnabled")]
        public bool BSecurityEnabled { get; set; }

        /// <summary>
        /// Indicate the 802.11 authentication algorithm that should be used to associate with the network.
        /// </summary>
        [JsonProperty("dot11AuthAlgorithm")]
        public uint Dot11AuthAlgorithm { get; set; }

        /// <summary>
        /// Computed on each access from the raw value and never serialized.
        /// </summary>
        [JsonIgnore]
        public AuthenticationAlgorithm AuthenticationAlgorithm => Dot11AuthAlgorithm.ToAuthenticationAlgorithm();

        /// <summary>
        /// Indicate the cipher algorithm that should be used to associate with the network.
        /// </summary>
        [JsonProperty("dot11CipherAlgorithm")]
        public uint Dot11CipherAlgorithm { get; set; }

        [JsonIgnore]
        public CipherAlgorithm CipherAlgorithm => Dot11CipherAlgorithm.ToCipherAlgorithm();

        /// <summary>
        /// Raw native BSS type value, kept as a number.
        /// </summary>
        [JsonProperty("dot11BssType")]
        public byte Dot11BssType { get; set; }

        /// <summary>
        /// The MAC address is kept as text in whatever format the payload uses.
        /// </summary>
        [JsonProperty("ucDot11MacAddress")]
        public string UcDot11MacAddress { get; set; }

        [JsonProperty("dot11BssPhyType")]
        public uint Dot11BssPhyType { get; set; }

        [JsonProperty("uDot11PhyIndex")]
        public uint UDot11PhyIndex { get; set; }

        /// <summary>
        /// A percentage from 0 to 100 in the native API.
        /// </summary>
        [JsonProperty("wlanSignalQuality")]
        public uint WlanSignalQuality { get; set; }

        [JsonProperty("ulRxRate")]
        public uint UlRxRate { get; set; }

        /// <summary>
        /// The property name drops the "Ul" prefix, but the JSON key is still "ulTxRate".
        /// </summary>
        [JsonProperty("ulTxRate")]
        public uint TxRate { get; set; }

        /// <summary>
        /// Not in the JSON; it must be set after deserializing, from the owning adapter's Id.
        /// </summary>
        [JsonIgnore]
        public Guid InterfaceGuid { get; set; }

        #endregion
    }

    public class WlanNetwork
    {
        #region RawData

        /// <summary>
        /// The profile name associated with the network. 
        /// </summary>
        [JsonProperty("strProfileName")]
        public string StrProfileName { get; set; }

        /// <summary>
        /// A string here, not the native SSID struct.
        /// </summary>
        [JsonProperty("ssid")]
        public string Ssid { get; set; }

        /// <summary>
        /// The infrastructure mode of the BSS network or set of BSSes that comprise the network. 
        /// </summary>
        [JsonProperty("dot11BssType")]
        public byte Dot11BssType { get; set; }

        /// <summary>
        /// A Boolean value that indicates whether the network is connectable. 
        /// </summary>
        [JsonProperty("bNetworkConnectable")]
        public bool BNetworkConnectable { get; set; }

        /// <summary>
        /// If the network is not connectable, this member contains the reason for the connection failure. If the network is connectable, the value in this member is undefined and should be ignored.
        /// </summary>
        [JsonProperty("wlanNotConnectableReason")]
        public uint WlanNotConnectableReason { get; set; }

        /// <summary>
        /// A Boolean value that indicates whether more than one PHY type is supported by the network.
        /// </summary>
        [JsonProperty("bMorePhyTypes")]
        public bool BMorePhyTypes { get; set; }

        /// <summary>
        /// An array of PHY types. The first uMorePhyTypeCount members contains additional PHY types supported by the wireless network. 
        /// </summary>
        [JsonProperty("dot11PhyTypes")]
        public uint[] Dot11PhyTypes { get; set; }

        /// <summary>
        /// The number of PHY types supported by available networks. 
        /// </summary>
        [JsonProperty("uNumberOfPhyTypes")]
        public uint UNumberOfPhyTypes { get; set; }

        /// <summary>
        /// The received signal strength of the network. The received signal quality will be a value between 0 and 100. A value of 0 implies an actual RSSI signal strength of -100 dbm. 
        /// </summary>
        [JsonProperty("wlanSignalQuality")]
        public uint SignalQuality { get; set; }

        /// <summary>
        /// A Boolean value that indicates whether security is enabled on the network. If this parameter is FALSE, no security is enabled on the network. If this parameter is TRUE, security is enabled on the network. 
        /// </summary>
        [JsonProperty("bSecurityEnabled")]
        public bool BSecurityEnabled { get; set; }

        /// <summary>
        /// Indicates the 802.11 authentication algorithm that is used when the station connects to the network for the first time. Subsequent authentications may not use the same algorithm if the network supports multiple authentication methods and the wireless adapter driver has negotiated a more secure authentication with the access point. 
        /// </summary>
        [JsonProperty("dot11DefaultAuthAlgorithm")]
        public uint Dot11DefaultAuthAlgorithm { get; set; }

        /// <summary>
        /// Computed from the raw default algorithm and never serialized.
        /// </summary>
        [JsonIgnore]
        public AuthenticationAlgorithm AuthenticationAlgorithm => Dot11DefaultAuthAlgorithm.ToAuthenticationAlgorithm();

        /// <summary>
        /// Indicates the cipher algorithm that is currently used in this network. Upon a successful connection, this member may indicate a different value from the WLAN_AVAILABLE_NETWORK::dot11DefaultCipherAlgorithm member in the WLAN_AVAILABLE_NETWORK structure. 
        /// </summary>
        [JsonProperty("dot11DefaultCipherAlgorithm")]
        public uint Dot11DefaultCipherAlgorithm { get; set; }

        [JsonIgnore]
        public CipherAlgorithm CipherAlgorithm => Dot11DefaultCipherAlgorithm.ToCipherAlgorithm();

        /// <summary>
        /// Indicates the number of BSSIDs in the wireless network. 
        /// </summary>
        [JsonProperty("uNumberOfBssids")]
        public uint UNumberOfBssids { get; set; }

        /// <summary>
        /// Raw native flag bits, kept without interpretation.
        /// </summary>
        [JsonProperty("dwFlags")]
        public uint DwFlags { get; set; }

        /// <summary>
        /// Not in the JSON; it must be set after deserializing.
        /// </summary>
        [JsonIgnore]
        public Guid InterfaceGuid { get; set; }


        /// <summary>
        /// Skipped on output when null; on input a missing key leaves the list null.
        /// </summary>
        [JsonProperty("bssEntries", NullValueHandling = NullValueHandling.Ignore)]
        public List<BssEntry> BssEntries { get; set; }
        #endregion

    }

    /// <summary>
    /// One access point entry for a visible network.
    /// </summary>
    public class BssEntry
    {
        /// <summary>
        /// The identifier of the PHY on which the AP is operating.
        /// </summary>
        [JsonProperty("uPhyId")]
        public UInt64 UPhyId { get; set; }

        /// <summary>
        /// The MAC address of the off-interface access point (AP). That is, the MAC address is from the AP associated with a neighboring channel, not the channel number to which the WLAN NIC is tuned.
        /// </summary>
        [JsonProperty("ucDot11MacAddress")]
        public string UcDot11MacAddress { get; set; }

        /// <summary>
        /// A WDI_BSS_TYPE-typed variable that contains the basic service set (BSS) network type of the network. Must be one of WDI_BSS_TYPE_INFRASTRUCTURE or WDI_BSS_TYPE_ADHOC.
        /// </summary>
        [JsonProperty("dot11BssType")]
        public byte Dot11BssType { get; set; }

        /// <summary>
        /// A WDI_PHY_TYPE-typed variable that contains the physical layer type of the network.
        /// </summary>
        [JsonProperty("dot11BssPhyType")]
        public UInt32 Dot11BssPhyType { get; set; }

        /// <summary>
        /// An LONG value that contains the receive signal strength in decibels per milliwatt (dBm). 
        /// </summary>
        [JsonProperty("lRssi")]
        public int LRssi { get; set; }

        /// <summary>
        /// A UCHAR value that contains the link quality reported by the NIC in percent.
        /// </summary>
        [JsonProperty("uLinkQuality")]
        public UInt32 ULinkQuality { get; set; }

        /// <summary>
        /// A BOOLEAN value that is FALSE if the channel number is outside the regulatory domain to which the WLAN NIC is currently tuned. This value is TRUE if the channel number is within the current regulatory domain.
        /// </summary>
        [JsonProperty("bInRegDomain")]
        public bool BInRegDomain { get; set; }

        /// <summary>
        /// A USHORT value that contains the beacon interval from the beacon or probe response frame sent by the network AP.
        /// </summary>
        [JsonProperty("usBeaconPeriod")]
        public UInt16 UsBeaconPeriod { get; set; }

        /// <summary>
        /// A ULONGLONG value that contains the time-stamp value reported by the off-channel AP in the beacon or probe response frame.
        /// </summary>
        [JsonProperty("ullTimestamp")]
        public UInt64 UllTimestamp { get; set; }

        /// <summary>
        /// A ULONGLONG value that contains the free-running host timestamp of the time at which the off-channel beacon or probe response was received. The host timestamp is a locally maintained timestamp that starts at zero when the device starts.
        /// </summary>
        [JsonProperty("ullHostTimestamp")]
        public UInt64 UllHostTimestamp { get; set; }

        /// <summary>
        /// A USHORT value that contains the capabilities of the 802.11 station as advertised in a beacon or probe response frame received by the wireless interface.
        /// </summary>
        [JsonProperty("usCapabilityInformation")]
        public UInt16 UsCapabilityInformation { get; set; }

        /// <summary>
        /// A ULONG value that contains the center frequency, in kHz.
        /// </summary>
        [JsonProperty("ulChCenterFrequency")]
        public UInt32 UlChCenterFrequency { get; set; }

        /// <summary>
        /// A WLAN_RATE_SET structure that contains the current set of data transmission rates supported by the adapter.
        /// </summary>
        [JsonProperty("wlanRateSet")]
        public UInt16[] WlanRateSet { get; set; }

        /// <summary>
        /// information elements contained within the probe response or beacon frame
        /// </summary>
        [JsonProperty("informationElements")]
        public byte[] InformationElements { get; set; }
    }
}
