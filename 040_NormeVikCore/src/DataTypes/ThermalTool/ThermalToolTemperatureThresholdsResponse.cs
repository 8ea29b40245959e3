/*
 * JSON reply with the warning and critical temperature thresholds. The module name is kept in
 * memory only and left out of the JSON.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes.ThermalTool
{
    [JsonObject]
    public class ThermalToolTemperatureThresholdsResponse : Serialization<ThermalToolTemperatureThresholdsResponse>
    {
        [JsonIgnore]
        public string ModuleName { get; set; }

        [JsonProperty("warning")]
        public long Warning { get; set; }

        [JsonProperty("critical")]
        public long Critical { get; set; }
    }
}
