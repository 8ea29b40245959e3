/*
 * Two optional flags, "disableOnBatteryLow" and "isEnableUnsafe", using the same keys as
 * PrivacyAlertSettings, each omitted when null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public class PrivacyGuardSettings : Serialization<PrivacyGuardSettings>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "disableOnBatteryLow")]
        public bool? DisableOnBatteryLow { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "isEnableUnsafe")]
        public bool? IsEnableUnsafe { get; set; }
    }
}
