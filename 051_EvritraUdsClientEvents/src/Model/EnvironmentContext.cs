using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Model;

/// <summary>
/// Describes information about the environment that the product was running in when the event was generated.
/// </summary>
public class EnvironmentContext
{
    /// <summary>
    /// Represents the timestamp that indicates the first time the product was run. 
    /// May also be considered the installation date of the product. 
    /// It is persisted as ISO 8601 UTC.
    /// </summary>
    [JsonPropertyName("firstRunDate")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string FirstRunDate { get; set; }

    /// <summary>
    /// Represents the geography that the customer is from. Ex: "NA" for North America.
    /// </summary>
    [JsonPropertyName("geo")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Geo { get; set; }

    /// <summary>
    /// Represents the specific language. Ex: "en-US" is the English language used in the United States.
    /// </summary>
    [JsonPropertyName("locale")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Locale { get; set; }

    /// <summary>
    /// Represents an identifier that can link a group of events together for analytics purposes.
    /// </summary>
    [JsonPropertyName("sessionId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string SessionID { get; set; }

    /// <summary>
    /// Represents the operating system of the device running the product.
    /// </summary>
    [JsonPropertyName("os")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Os { get; set; }

    /// <summary>
    /// Represents the specific version of the operating system.
    /// </summary>
    [JsonPropertyName("osVersion")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string OsVersion { get; set; }
}
