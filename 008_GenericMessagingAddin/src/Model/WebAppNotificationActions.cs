/*
 * Action set that GetActionsJson serializes into a notification's Launch string: one body action
 * plus an optional array of buttons.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.Model
{
    public class WebAppNotificationActions : Serialization<WebAppNotificationActions>
    {
       [JsonProperty("body")]
        public WebAppNotificationAction Body { get; set; }

        [JsonProperty("buttons")]
        public WebAppNotificationAction[] Buttons { get; set; }
    }
}
