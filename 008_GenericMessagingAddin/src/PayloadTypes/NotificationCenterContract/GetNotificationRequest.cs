using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Get-Notifications payload: what to return (count or content) of which notifications.
    /// </summary>
    public class GetNotificationRequest : Serialization<GetNotificationRequest>
    {
        [JsonProperty("type")]
        public GetNotificationType? Type { get; set; }

        [JsonProperty("category")]
        public GetNotificationCategory? Category { get; set; }
    }
}
