using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class AdvancedGPUCapbilityData : Evritra.VantageService.Utilities.SerializeUtil.Serialization<AdvancedGPUCapbilityData>
    {
        [JsonProperty("majorVer")] public int MajorVer { get; set; }
        [JsonProperty("minorVer")] public int MinorVer { get; set; }
        [JsonProperty("supportedGPUMode")] public List<string> SupportedGPUMode { get; set; } = new List<string>();
    }
}
