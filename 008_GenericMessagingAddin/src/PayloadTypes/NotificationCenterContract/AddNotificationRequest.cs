using System;
using Evritra.VantageService.Utilities.SerializeUtil;
using GenericMessagingAddin.Model;
using Newtonsoft.Json;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    /// <summary>
    /// Add-Notification payload: one notification for the in-app notification center.
    /// </summary>
    public class AddNotificationRequest : Serialization<AddNotificationRequest>
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("initiative")]
        public string Initiative { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("actions")]
        public WebAppNotificationActions Actions { get; set; }
    }
}
