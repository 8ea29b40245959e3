using Newtonsoft.Json;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    public class SingleNotificationData
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
