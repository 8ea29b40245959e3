using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;

namespace BrivoRix.PayloadTypes.V2
{
    /// <summary>
    /// Contains a message to be sent to the frontend
    /// </summary>
    public class MessagingNotification : Serialization<MessagingNotification>
    {
        /// <summary>
        /// The unique ID indicating the type of notification and string resource to be used by the front end
        /// </summary>
        [JsonProperty("notificationId")]
        public Guid NotificationId { get; set; }

        /// <summary>
        /// Value to insert in the {0} placeholder of the notification text
        /// </summary>
        [JsonProperty("notificationArguments")]
        public string NotificationArguments { get; set; }

        /// <summary>
        /// The name of the add-in sending the notification
        /// </summary>
        [JsonProperty("plugin", Required = Required.Default)]
        public string PluginName { get; set; }
    }
}
