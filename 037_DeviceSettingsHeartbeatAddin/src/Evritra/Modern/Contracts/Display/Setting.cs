using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Display
{
    public class Setting
    {
        [JsonProperty("key")]
        public string key { get; set; }

        [JsonProperty("value")]
        public string value { get; set; }

        [JsonProperty("enabled")]
        public string enabled { get; set; }
    }
}
