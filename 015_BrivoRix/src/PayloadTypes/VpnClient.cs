/*
 * Describes one VPN client by id, icon and name, with an optional rank and an optional default
 * flag that are omitted when null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public class VpnClient : Serialization<VpnClient>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "rank")]
        public int? Rank { get; set; }
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "is_default")]
        public bool? IsDefault { get; set; }
        /// <summary>
        /// Keys mix snake_case ("is_default") and camelCase ("vpnType"), and each is written
        /// exactly as spelled.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "vpnType")]
        public Vpntype VPNType { get; set; }
    }
}
