using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.ThinkKBDManager
{
    public class Capability
    {
        [JsonProperty("key")]
        public string key { get; set; }

        [JsonProperty("value")]
        public string value { get; set; }
    }
}
