/*
 * Optional long values for eye care and posture warning, each left out of the JSON when null, like
 * the other metrics types.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public class WellnessModeMetrics : Serialization<WellnessModeMetrics>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "eyeCare")]
        public long? EyeCare { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "postureWarning")]
        public long? PostureWarning { get; set; }
    }
}
