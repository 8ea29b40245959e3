using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Get-NotificationsEx payload: the version ("2") and the Get-Notifications request as data.
    /// </summary>
    public class GetNotificationRequestEx : Serialization<GetNotificationRequestEx>
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("data")]
        public GetNotificationRequest Data { get; set; }
    }
}
