using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Read-Notifications payload: the ids of the notifications to mark read, given either as
    /// {"messageIds":[...]} or as a bare JSON array.
    /// </summary>
    public class ReadNotificationRequest : Serialization<ReadNotificationRequest>
    {
        [JsonProperty("messageIds")]
        public string[] MessageIds { get; set; }

        public static ReadNotificationRequest FromString(string payload)
        {
            var token = string.IsNullOrWhiteSpace(payload) ? null : JToken.Parse(payload);
            if (token is JArray array)
            {
                return new ReadNotificationRequest { MessageIds = array.ToObject<string[]>() };
            }
            return token?.ToObject<ReadNotificationRequest>();
        }
    }
}
