/*
 * Describes per-app metric collection preferences in JSON: AppIdentifier pairs a language with an
 * Application, and AppMetricSettingResponse wraps an Application alone. An Application carries its
 * ID, collection state, friendly name, localized description and confirmation texts, and an admin
 * requirement, with JSON keys fixed by JsonProperty.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Common.PayloadTypes.MetricPreferences
{
    public sealed class AppIdentifier : Serialization<AppIdentifier>
    {
        [JsonProperty("lang")] public string Lang { get; set; }

        [JsonProperty("app")] public Application App { get; set; }
    }

    public class Application
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("metricCollectionState")]
        public string MetricCollectionState { get; set; }

        [JsonProperty("friendlyName")] public string FriendlyName { get; set; }

        [JsonProperty("descriptions")] public Description[] Descriptions { get; set; }

        [JsonProperty("confirmations")] public Confirmation[] Confirmations { get; set; }

        /// <summary>
        /// Kept as a string rather than a bool, so whatever text the JSON holds passes through
        /// unchanged.
        /// </summary>
        [JsonProperty("requireAdmin")] public string RequireAdmin { get; set; }
    }

    public class Description
    {
        [JsonProperty("lang")] public string Lang { get; set; }

        [JsonProperty("text")] public string Text { get; set; }
    }


    public class Confirmation
    {
        [JsonProperty("lang")] public string Lang { get; set; }

        [JsonProperty("text")] public string Text { get; set; }
    }

    public sealed class AppMetricSettingResponse : Serialization<AppMetricSettingResponse>
    {
        [JsonProperty("app")] public Application App { get; set; }
    }
}
