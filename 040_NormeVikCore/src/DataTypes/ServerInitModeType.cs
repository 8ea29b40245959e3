/*
 * Ways the server can be started, written to JSON by member name, such as AsElevatedUser.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NormeVik.Core.DataTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ServerInitModeType
    {
        AsParentProcess,
        AsDeElevatedUser,
        AsElevatedUser,
        InitTypeElevatedTrusted,
        InitTypeIsASP,
        InitTypeStandard
    }
}
