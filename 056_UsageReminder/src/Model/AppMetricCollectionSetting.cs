/*
 * Json.NET wrapper that maps one "app" key to a Contracts App object.
 */
using Newtonsoft.Json;
using Contracts;

namespace UsageReminder.Model
{
    public sealed class AppMetricCollectionSetting
    {
        [JsonProperty("app")]
        public App App { get; set; }
    }
}
