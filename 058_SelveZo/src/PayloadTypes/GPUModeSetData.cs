using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class GPUModeSetData : Evritra.VantageService.Utilities.SerializeUtil.Serialization<GPUModeSetData>
    {
        [JsonProperty("result")] public bool Result { get; set; }
        [JsonProperty("processList")] public List<ProcessItem> ProcessList { get; set; }
    }
}
