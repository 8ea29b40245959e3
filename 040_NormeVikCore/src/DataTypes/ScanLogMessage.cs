using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// A message the engine logged for a test.
    /// </summary>
    [JsonObject]
    public class ScanLogMessage
    {
        public ScanLogMessage(MessageType type, string value)
        {
            Type = type;
            Value = value;
        }

        [JsonProperty("type")]
        public MessageType Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
