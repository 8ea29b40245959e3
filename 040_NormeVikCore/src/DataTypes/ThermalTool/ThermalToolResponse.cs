using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes.ThermalTool
{
    /// <summary>
    /// Thermal readings of one module.
    /// </summary>
    [JsonObject]
    public class ThermalToolResponse
    {
        [JsonProperty("moduleId")]
        public string ModuleId { get; set; }

        [JsonProperty("moduleName")]
        public string ModuleName { get; set; }

        [JsonProperty("devices")]
        public List<DeviceThermalTool> DevicesThermalTool { get; set; } = new List<DeviceThermalTool>();
    }
}
