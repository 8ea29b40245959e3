/*
 * Settings with two optional flags, a list of VpnClient entries and a list of strings under
 * "deletedVpnList".
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrivoRix.PayloadTypes.V2
{
    public class AutoPromptVPNSettings : Serialization<AutoPromptVPNSettings>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "promptForPublicNetwork")]
        public bool? PromptForPublicNetwork { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "isEnableUnsafe")]
        public bool? IsEnableUnsafe { get; set; }
        /// <summary>
        /// Both lists start empty, so a missing or null key in the input leaves an empty list,
        /// never null, and code can iterate over them without a null check.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "vpnClients")]
        public List<VpnClient> VpnClients { get; set; } = new List<VpnClient>();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "deletedVpnList")]
        public List<string> DeletedVpnList { get; set; } = new List<string>();
    }
}
