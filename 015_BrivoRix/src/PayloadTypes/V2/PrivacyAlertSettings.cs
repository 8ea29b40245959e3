/*
 * Optional privacy alert settings: two flags, plus an Alert value under "alertDuration" and a
 * Notification value under "notificationTiming". All four are nullable and omitted when null, so
 * only settings that carry a value reach the JSON.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public class PrivacyAlertSettings : Serialization<PrivacyAlertSettings>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "disableOnBatteryLow")]
        public bool? DisableOnBatteryLow { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "isEnableUnsafe")]
        public bool? IsEnableUnsafe { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "alertDuration")]
        public Alert? AlertDuration { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "notificationTiming")]
        public Notification? NotificationTiming { get; set; }
    }
}
