using Newtonsoft.Json;

namespace Common.Model
{
    /// <summary>
    /// The application block of an upload envelope.
    /// </summary>
    internal class AppInfo
    {
        [JsonProperty(PropertyName = "app_id")]
        public string AppID { get; set; }

        [JsonProperty(PropertyName = "app_name")]
        public string AppName { get; set; }

        [JsonProperty(PropertyName = "app_version")]
        public string AppVersion { get; set; }

        [JsonProperty(PropertyName = "channel")]
        public DeliveryChannel Channel { get; set; }
    }
}
