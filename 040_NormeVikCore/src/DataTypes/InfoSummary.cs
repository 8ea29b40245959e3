using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// One named piece of information about a device; Index tells which resource it belongs to.
    /// </summary>
    [JsonObject]
    public class InfoSummary
    {
        [JsonProperty("index")]
        public string Index { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
