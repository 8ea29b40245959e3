using Newtonsoft.Json;

namespace VisionProtectionContract
{
    public class Setting
    {
        [JsonProperty("key")]
        public string key { get; set; }

        [JsonProperty("value")]
        public string value { get; set; }
    }
}
