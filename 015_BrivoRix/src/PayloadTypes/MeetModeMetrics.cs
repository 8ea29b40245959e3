/*
 * Holds optional long values for five features, each left out of the JSON when null, so a payload
 * carries only the features that were set. For example, {"hdr":3} deserializes with Hdr = 3 and
 * the other four null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public class MeetModeMetrics : Serialization<MeetModeMetrics>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "lowLightEnhancer")]
        public long? LowLightEnhancer { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "virtualPresenter")]
        public long? VirtualPresenter { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "hdr")]
        public long? Hdr { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "autoFraming")]
        public long? AutoFraming { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "backgroundBlur")]
        public long? BackgroundBlur { get; set; }
    }
}
