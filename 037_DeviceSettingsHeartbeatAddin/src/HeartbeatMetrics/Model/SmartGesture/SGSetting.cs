using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.SmartGesture
{
    public class SGSetting
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }
    }
}
