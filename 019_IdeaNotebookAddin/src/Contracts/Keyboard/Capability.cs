using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Keyboard
{
    public class Capability
    {
        [JsonProperty("key")]
        public string key { get; set; }

        [JsonProperty("value")]
        public string value { get; set; }

        /// <summary>
        /// The metrics callers spell the pair Key/Value; both spellings hold the same data.
        /// </summary>
        [JsonIgnore]
        public string Key { get { return key; } set { key = value; } }

        [JsonIgnore]
        public string Value { get { return value; } set { this.value = value; } }
    }
}
