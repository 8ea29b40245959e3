/*
 * Notification action payload with three string fields, inheriting
 * Serialization<NotificationAction>. Json.NET writes the fields under the lower-camel names given
 * in the JsonProperty attributes.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace RenveVel.PayloadTypes
{
    public class NotificationAction : Serialization<NotificationAction>
    {
        [JsonProperty("notificationId")]
        public string NotificationID { get; set; }

        [JsonProperty("notificationArguments")]
        public string NotificationArguments { get; set; }

        [JsonProperty("plugin")]
        public string PluginName { get; set; }
    }
}
