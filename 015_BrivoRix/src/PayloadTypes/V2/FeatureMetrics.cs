/*
 * Holds one optional long under "start", written only when it has a value.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public class FeatureMetrics : Serialization<FeatureMetrics>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "start")]
        public long? Start { get; set; }
    }
}
