using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Delete-Notifications payload: the ids of the notifications to delete, given either as
    /// {"messageIds":[...]} or as a bare JSON array.
    /// </summary>
    public class DeleteNotificationRequest : Serialization<DeleteNotificationRequest>
    {
        [JsonProperty("messageIds")]
        public string[] MessageIds { get; set; }

        public static DeleteNotificationRequest FromString(string payload)
        {
            var token = string.IsNullOrWhiteSpace(payload) ? null : JToken.Parse(payload);
            if (token is JArray array)
            {
                return new DeleteNotificationRequest { MessageIds = array.ToObject<string[]>() };
            }
            return token?.ToObject<DeleteNotificationRequest>();
        }
    }
}
