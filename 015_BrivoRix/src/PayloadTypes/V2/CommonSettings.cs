/*
 * Single optional "disableOnBatteryLow" flag; the same key appears in the posture warning, privacy
 * alert and privacy guard settings.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public class CommonSettings : Serialization<CommonSettings>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "disableOnBatteryLow")]
        public bool? DisableOnBatteryLow { get; set; }
    }
}
