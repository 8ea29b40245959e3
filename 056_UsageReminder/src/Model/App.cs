using Newtonsoft.Json;

namespace UsageReminder.Model
{
    /// <summary>
    /// The app part of a MetricPreferences answer: its metric collection state, "On" or "Off".
    /// </summary>
    public sealed class App
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("metricCollectionState")]
        public string MetricCollectionState { get; set; }
    }
}
