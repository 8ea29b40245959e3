/*
 * One action in a notification's actions JSON, serialized as name, type and param; it is used both
 * for the body action and for each button.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.Model
{
    public class WebAppNotificationAction : Serialization<WebAppNotificationAction>
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("param")]
        public string Parameter { get; set; }
    }
}
