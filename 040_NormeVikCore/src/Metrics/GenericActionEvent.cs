using Newtonsoft.Json;

namespace NormeVik.Core.Metrics
{
    /// <summary>
    /// A usage metric of a generic action (add-in start, a page shown...).
    /// </summary>
    [JsonObject]
    public class GenericActionEvent
    {
        [JsonProperty("TaskName")]
        public string TaskName { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Data")]
        public string Data { get; set; }
    }
}
