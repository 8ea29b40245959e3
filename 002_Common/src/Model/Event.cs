using Newtonsoft.Json;

namespace Common.Model
{
    /// <summary>
    /// One event of an upload envelope; Data is the event's JSON when it parsed, else its text.
    /// </summary>
    internal class Event
    {
        [JsonProperty(PropertyName = "event_name")]
        public string EventName { get; set; }

        [JsonProperty(PropertyName = "tag")]
        public string Tag { get; set; }

        [JsonProperty(PropertyName = "count")]
        public string Count { get; set; }

        [JsonProperty(PropertyName = "priority")]
        public string Priority { get; set; }

        [JsonProperty(PropertyName = "occurance_date")]
        public string OccuranceDate { get; set; }

        [JsonProperty(PropertyName = "data")]
        public object Data { get; set; }
    }
}
