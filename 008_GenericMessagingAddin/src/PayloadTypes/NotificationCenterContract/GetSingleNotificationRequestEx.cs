using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Get-SingleNotification payload: the version ("2") and the id of the notification.
    /// </summary>
    public class GetSingleNotificationRequestEx : Serialization<GetSingleNotificationRequestEx>
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("data")]
        public SingleNotificationData Data { get; set; }
    }
}
