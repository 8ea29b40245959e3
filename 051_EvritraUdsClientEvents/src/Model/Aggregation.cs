using System;
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Model;

public class Aggregation
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [JsonPropertyName("method")]
    public AggregationMethod Method { get; set; }
    [JsonPropertyName("count")]
    public int Count { get; set; }
    /// <summary>
    /// The JSON names are crossed: FirstTime serializes as "lastTime" and LastTime as "firstTime".
    /// </summary>
    [JsonPropertyName("lastTime")]
    public DateTime FirstTime { get; set; }
    [JsonPropertyName("firstTime")]
    public DateTime LastTime { get; set; }

    /// <summary>
    /// Item ids stay local and are never sent.
    /// </summary>
    [JsonIgnore]
    public int FirstItemId { get; set; }
    [JsonIgnore]
    public int LastItemId { get; set; }
}
