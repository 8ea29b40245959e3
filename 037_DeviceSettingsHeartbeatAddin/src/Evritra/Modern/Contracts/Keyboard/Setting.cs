using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Keyboard
{
    public class Setting
    {
        [JsonProperty("key")]
        public string key { get; set; }

        [JsonProperty("value")]
        public string value { get; set; }

        [JsonProperty("errorCode")]
        public ErrorCodeType? errorCode { get; set; }
    }
}
