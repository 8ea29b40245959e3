using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.ThinkKBDManager
{
    public class Setting
    {
        [JsonProperty("key")]
        public string key { get; set; }

        [JsonProperty("value")]
        public string value { get; set; }
    }
}
