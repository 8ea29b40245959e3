/*
 * Names a scenario, a feature and whether to enable it, plus a VantageType sent under the key
 * "segment"; no field is nullable, so all four are always written.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using BrivoRix.Common;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public class PreviewSettings : Serialization<PreviewSettings>
    {
        [JsonProperty(PropertyName = "scenario")]
        public SmartScenario Scenario { get; set; }
        [JsonProperty(PropertyName = "feature")]
        public SmartModesFeature Feature { get; set; }
        [JsonProperty(PropertyName = "enable")]
        public bool Enable { get; set; }
        [JsonProperty(PropertyName = "segment")]
        public VantageType VantageType { get; set; }
    }
}
