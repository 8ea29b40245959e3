/*
 * Result of a launch command: a LaunchAppStatus sent by member name through StringEnumConverter,
 * plus optional error text.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SecurityCenterContract.DataTypes.LaunchApplication
{
    public sealed class LaunchApplicationResponse : Serialization<LaunchApplicationResponse>
    {
        [JsonProperty("status")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public LaunchAppStatus Status { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
