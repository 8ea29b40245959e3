using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// A notice a module shows the user before a scan, such as turning airplane mode off.
    /// </summary>
    [JsonObject]
    public class Message
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum SeverityType
        {
            Warning
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("severity")]
        public SeverityType Severity { get; set; }
    }
}
