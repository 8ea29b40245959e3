using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.Power
{
    public class Capability
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
