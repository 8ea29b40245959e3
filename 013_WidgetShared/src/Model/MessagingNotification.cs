/*
 * JSON shape of a messaging notification: an id, its arguments as one string, and the plugin name,
 * which maps from the "plugin" key.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace WidgetShared.Model
{
    public class MessagingNotification:Serialization<MessagingNotification>
    {
        [JsonProperty("notificationId")]
        public string NotificationId { get; set; }

        [JsonProperty("notificationArguments")]
        public string NotificationArguments { get; set; }
        
        [JsonProperty("plugin")]
        public string PluginName { get; set; }
    }
}
