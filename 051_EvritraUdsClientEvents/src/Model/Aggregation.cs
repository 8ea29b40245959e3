/*
 * Holds how repeated events were combined: method, count and time span go into the JSON, while the
 * first and last item ids stay out of it.
 */
using System;
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Model;

public class Aggregation
{
    /// <summary>
    /// Written as the enum member's name rather than its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [JsonPropertyName("method")]
    public AggregationMethod Method { get; set; }
    [JsonPropertyName("count")]
    public int Count { get; set; }
    [JsonPropertyName("firstTime")]
    public DateTime FirstTime { get; set; }
    [JsonPropertyName("lastTime")]
    public DateTime LastTime { get; set; }

    [JsonIgnore]
    public int FirstItemId { get; set; }
    [JsonIgnore]
    public int LastItemId { get; set; }
}
