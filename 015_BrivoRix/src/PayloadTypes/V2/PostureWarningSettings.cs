/*
 * Optional posture settings: a battery flag, two integers for distance and sensitivity, and an
 * "isCurrentSet" flag. Each is omitted when null, so a partial object such as {"distance":2}
 * leaves the other three null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public class PostureWarningSettings : Serialization<PostureWarningSettings>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "disableOnBatteryLow")]
        public bool? DisableOnBatteryLow { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "distance")]
        public int? Distance { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "sensitivity")]
        public int? Sensitivity { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "isCurrentSet")]
        public bool? IsCurrentSet { get; set; }
    }
}
