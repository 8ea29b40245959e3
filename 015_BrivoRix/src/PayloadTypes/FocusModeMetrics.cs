/*
 * Holds an optional "distractingDomains" number that is omitted from the JSON when null; the same
 * key is a bool? in FocusModeSettings.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public class FocusModeMetrics : Serialization<FocusModeMetrics>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "distractingDomains")]
        public long? DistractingDomains { get; set; }
    }
}
