using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Read-NotificationsEx payload: the version ("2") and the ids of the notifications.
    /// </summary>
    public class ReadNotificationRequestEx : Serialization<ReadNotificationRequestEx>
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("messageIds")]
        public string[] MessageIds { get; set; }
    }
}
