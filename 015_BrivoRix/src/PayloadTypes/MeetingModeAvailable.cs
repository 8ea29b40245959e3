/*
 * Holds two availability flags; because they are non-nullable bools, the Ignore setting never
 * omits them. The key here is "autoframing", not the "autoFraming" used elsewhere.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public class MeetingModeAvailable : Serialization<MeetingModeAvailable>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "backgroundBlur")]
        public bool BackgroundBlur { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "autoframing")]
        public bool Autoframing { get; set; }
    }
}
