/*
 * Written to JSON by their EnumMember values, so Health is sent as capacity and Degraded as
 * degraded.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NormeVik.Core.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ComplementaryInformationEntryKeys
    {
        [EnumMember(Value = "capacity")]
        Health,
        [EnumMember(Value = "degraded")]
        Degraded
    }
}
