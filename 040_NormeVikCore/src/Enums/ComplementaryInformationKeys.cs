/*
 * Its only key is written to JSON by its EnumMember value, BATTERY_HEALTH, not by the member name.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NormeVik.Core.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ComplementaryInformationKeys
    {
        [EnumMember(Value = "BATTERY_HEALTH")]
        BatteryHealth
    }
}
