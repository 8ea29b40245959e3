/*
 * Describes one endpoint of a product policy for JSON. Aggregation and ableness travel as raw
 * strings under their JSON names, and the typed properties parse that text without regard to case
 * on read, return Unknown when it is null or not recognised, and write the enum member name back
 * on set.
 */
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Model
{
    public enum AggregationMethod
    {
        Unknown,
        None,
        Product,
        Component,
        Action,
        Name
    }

    public class EndpointPolicy
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        /// <summary>
        /// Left out of the JSON so that only the string form below is serialized.
        /// </summary>
        [JsonIgnore]
        public AggregationMethod Aggregation
        {
            get
            {
                // Numeric text also parses, so "2" yields Product, and the ignoreCase flag lets
                // "component" match Component.
                if (!System.Enum.TryParse(XAggregationText, true, out AggregationMethod method))
                {
                    return AggregationMethod.Unknown;
                }

                return method;
            }
            set
            {
                XAggregationText = value.ToString();
            }
        }

        [JsonPropertyName("aggregation")]
        public string XAggregationText { get; set; }

        [JsonIgnore]
        public Ableness Ableness
        {
            get
            {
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

        [JsonPropertyName("ableness")]
        public string XAblenessText { get; set; }

        [JsonPropertyName("path")]
        public string Path { get; set; }
    }
}
