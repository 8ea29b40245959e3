using Newtonsoft.Json;

namespace Evritra.Multimedia.PayloadTypes
{
    public class Capability
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
