/*
 * Optional "turnOffTimer" value, with the same key and int? type as FocusModeSettings.Timer.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public class FocusTimeSettings : Serialization<FocusTimeSettings>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "turnOffTimer")]
        public int? Timer { get; set; }
    }
}
