/*
 * Reports per-feature error values plus an overall "hasError" flag as JSON, and holds three
 * further values that exist only in memory.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using BrivoRix.Common;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public sealed class FeatureStatus : Serialization<FeatureStatus>
    {
        [JsonProperty("hasError")]
        public bool HasError { get; set; }

        [JsonProperty("privacyAlert")]
        public EvritraViewErrorType PrivacyAlert { get; set; }

        [JsonProperty("privacyGuard")]
        public EvritraViewErrorType PrivacyGuard { get; set; }

        /// <summary>
        /// Unlike its neighbours, this is a plain int rather than an EvritraViewErrorType.
        /// </summary>
        [JsonProperty("autoPromptVPN")]
        public int AutoPromptVPN { get; set; }

        [JsonProperty("lowLightEnhancer")]
        public EvritraViewErrorType LowLightEnhancer { get; set; }

        [JsonProperty("backgroundBlur")]
        public EvritraViewErrorType BackgroundBlur { get; set; }

        [JsonProperty("autoFraming")]
        public EvritraViewErrorType AutoFraming { get; set; }

        [JsonProperty("eyeCare")]
        public EvritraViewErrorType EyeCare { get; set; }

        [JsonProperty("postureWarning")]
        public EvritraViewErrorType PostureWarning { get; set; }

        /// <summary>
        /// JsonIgnore keeps this property and the next two out of both serialization and
        /// deserialization, so any value set here is lost after a round trip through JSON; the
        /// nullable type lets null mean not set.
        /// </summary>
        [JsonIgnore]
        public EvritraViewErrorType? EvritraViewError { get; set; }

        [JsonIgnore]
        public EvritraViewErrorType? AwareError { get; set; }

        [JsonIgnore]
        public bool IsScanned { get; set; }
    }
}
