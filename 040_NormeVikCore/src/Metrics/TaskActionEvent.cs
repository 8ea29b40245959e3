using Newtonsoft.Json;

namespace NormeVik.Core.Metrics
{
    /// <summary>
    /// A usage metric of a task run: its result, how often, with what parameter and how long it
    /// took. Every field is text, as the recorder receives it.
    /// </summary>
    [JsonObject]
    public class TaskActionEvent
    {
        [JsonProperty("TaskName")]
        public string TaskName { get; set; }

        [JsonProperty("TaskResult")]
        public string TaskResult { get; set; }

        [JsonProperty("TaskCount")]
        public string TaskCount { get; set; }

        [JsonProperty("TaskParm")]
        public string TaskParm { get; set; }

        [JsonProperty("TaskDuration")]
        public string TaskDuration { get; set; }
    }
}
