/*
 * Three-state setting that is serialized to and from JSON by name rather than by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.PayloadTypes.Vantage.Telemetry
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MetricsSettings
    {
        NotSet,
        Enabled,
        Disabled,
    }
}
