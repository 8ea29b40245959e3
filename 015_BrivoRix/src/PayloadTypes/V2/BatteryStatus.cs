/*
 * Optional "isLow" flag, left out of the JSON when null so that absence differs from false.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public class BatteryStatus : Serialization<BatteryStatus>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "isLow")]
        public bool? IsLow { get; set; }
    }
}
