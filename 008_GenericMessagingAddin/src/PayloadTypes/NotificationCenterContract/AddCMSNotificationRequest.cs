using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Add-CMSNotification payload: the version ("2") and the CMS message to add, named as in
    /// Queue-Message.
    /// </summary>
    public class AddCMSNotificationRequest : Serialization<AddCMSNotificationRequest>
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("data")]
        public MessageQueueRequest Data { get; set; }
    }
}
