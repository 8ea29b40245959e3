using System.Collections.Generic;
using NormeVik.Core.DataTypes.ThermalTool;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// One thermal reading pass: the modules read, with their devices.
    /// </summary>
    [JsonObject]
    public class DoThermalToolResponse : Serialization<DoThermalToolResponse>
    {
        [JsonProperty("modules")]
        public List<ThermalToolResponse> Modules { get; set; } = new List<ThermalToolResponse>();

        [JsonProperty("finalResultCode")]
        public string FinalResultCode { get; set; }
    }
}
