using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Payload of DoExecutionThermalTool: the module ids to read and the seconds between readings.
    /// </summary>
    [JsonObject]
    public class DoThermalToolRequest : Serialization<DoThermalToolRequest>
    {
        [JsonProperty("modules")]
        public List<string> Modules { get; set; } = new List<string>();

        [JsonProperty("executionTime")]
        public int ExecutionTime { get; set; }
    }
}
