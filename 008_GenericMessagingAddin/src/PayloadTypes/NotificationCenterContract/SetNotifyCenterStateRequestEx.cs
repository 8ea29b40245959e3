using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Set-StateEx payload: the version ("2") and whether the badge is on.
    /// </summary>
    public class SetNotifyCenterStateRequestEx : Serialization<SetNotifyCenterStateRequestEx>
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("enable")]
        public bool Enable { get; set; }
    }
}
