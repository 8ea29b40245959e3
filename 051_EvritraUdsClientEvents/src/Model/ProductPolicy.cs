/*
 * Models the per-product section of the event policy JSON and the Ableness enum it shares with
 * endpoints. A product policy carries version minimums, an optional sampling percentage, a minimum
 * period kept as text, allowed and unallowed name lists split by action, component and event name,
 * with and without data, actions excluded from aggregation, and its endpoints. Nothing here checks
 * or cross-checks any field.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Model
{
    /// <summary>
    /// Unknown is the first member and so the default value, and the parsing getters also fall back
    /// to it for null or unrecognised text.
    /// </summary>
    public enum Ableness
    {
        Unknown,
        Enabled,
        Disabled
    }

    public class ProductPolicy
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        /// <summary>
        /// Kept as plain strings, and this type does no version comparison.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("minimumSdkVersion")]
        public string MinimumSdkVersion { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("minimumProductVersion")]
        public string MinimumProductVersion { get; set; }

        /// <summary>
        /// Nullable so that a missing value stays distinct from zero and is left out again when
        /// written.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("samplingPercentage")]
        public double? SamplingPercentage { get; set; }

        /// <summary>
        /// Held as unparsed text, and this type does not interpret its format.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("minimumPeriodBetween")]
        public string MinimumPeriodBetween { get; set; }

        /// <summary>
        /// Each list is null when it is absent from the JSON, so readers must allow for null as
        /// well as empty, and WhenWritingNull keeps an absent list absent on output.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("allowedActions")]
        public IEnumerable<string> AllowedActions { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("allowedComponents")]
        public IEnumerable<string> AllowedComponents { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("allowedEventNames")]
        public IEnumerable<string> AllowedEventNames { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("unallowedActions")]
        public IEnumerable<string> UnallowedActions { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("unallowedComponents")]
        public IEnumerable<string> UnallowedComponents { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("unallowedEventNames")]
        public IEnumerable<string> UnallowedEventNames { get; set; }

        /// <summary>
        /// The WithData lists mirror the six lists above as a separate set, and this type does not
        /// relate the two sets.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("allowedActionsWithData")]
        public IEnumerable<string> AllowedActionsWithData { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("allowedComponentsWithData")]
        public IEnumerable<string> AllowedComponentsWithData { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("allowedEventNamesWithData")]
        public IEnumerable<string> AllowedEventNamesWithData { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("unallowedActionsWithData")]
        public IEnumerable<string> UnallowedActionsWithData { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("unallowedComponentsWithData")]
        public IEnumerable<string> UnallowedComponentsWithData { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("unallowedEventNamesWithData")]
        public IEnumerable<string> UnallowedEventNamesWithData { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("excludedAggregationActions")]
        public IEnumerable<string> ExcludedAggregationActions { get; set; }

        [JsonIgnore]
        public Ableness Ableness
        {
            get
            {
                // Parses the same way as EndpointPolicy.Ableness: case is ignored, numeric text is
                // accepted and Unknown is returned on failure.
                if (!System.Enum.TryParse(XAblenessText, true, out Ableness ableness))
                {
                    return Ableness.Unknown;
                }

                return ableness;
            }
            set
            {
                XAblenessText = value.ToString();
            }
        }

        /// <summary>
        /// Unlike most fields here, this string has no null-omission attribute, so a null value is
        /// written as an explicit null.
        /// </summary>
        [JsonPropertyName("ableness")]
        public string XAblenessText { get; set; }

        /// <summary>
        /// Null when the JSON has no endpoints key.
        /// </summary>
        [JsonPropertyName("endpoints")]
        public IEnumerable<EndpointPolicy> Endpoints { get; set; }
    }
}
