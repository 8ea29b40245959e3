using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.OLED
{
    public class Setting
    {
        [JsonProperty("key")]
        public string key { get; set; }

        [JsonProperty("value")]
        public string value { get; set; }

        [JsonProperty("trigger")]
        public string trigger { get; set; }

        [JsonProperty("timer")]
        public string timer { get; set; }
    }
}
