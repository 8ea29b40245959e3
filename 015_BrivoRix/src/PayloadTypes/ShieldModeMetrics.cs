/*
 * Holds optional long values for privacy alert, privacy guard and VPN prompting, each omitted from
 * the JSON when null; the keys match the ones FeatureStatus uses for those features.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public class ShieldModeMetrics : Serialization<ShieldModeMetrics>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "privacyAlert")]
        public long? PrivacyAlert { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "privacyGuard")]
        public long? PrivacyGuard { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "autoPromptVPN")]
        public long? AutoPromptVPN { get; set; }
    }
}
