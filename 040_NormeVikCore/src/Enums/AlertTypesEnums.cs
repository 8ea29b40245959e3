/*
 * Alert levels written to JSON as camel-case strings, e.g. NoData becomes noData.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace NormeVik.Core.Enums
{
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum AlertTypesEnums
    {
        Critical,
        Warning,
        None,
        NoData
    }
}
