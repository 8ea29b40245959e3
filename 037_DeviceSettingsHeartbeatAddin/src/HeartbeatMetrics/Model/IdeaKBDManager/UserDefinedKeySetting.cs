using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.IdeaKBDManager
{
    public class UserDefinedKeySetting
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
