using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class GPUModeKillProcess : Evritra.VantageService.Utilities.SerializeUtil.Serialization<GPUModeKillProcess>
    {
        [JsonProperty("processList")] public List<ProcessItem> ProcessList { get; set; }
    }
}
