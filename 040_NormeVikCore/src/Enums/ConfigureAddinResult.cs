/*
 * Outcome of add-in configuration, written as camel-case JSON. Error is an alias of Fail, value 2.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace NormeVik.Core.Enums
{
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum ConfigureAddinResult
    {
        Success,
        AlreadyConfigured,
        Fail,
        Error = Fail
    }
}
