using Newtonsoft.Json;

namespace DeviceSettingsHeartbeatAddin.Model.SEMetrics
{
    public class Setting
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }
    }
}
