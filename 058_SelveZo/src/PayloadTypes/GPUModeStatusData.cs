using SelveZo.WMI;
using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class GPUModeStatusData : Evritra.VantageService.Utilities.SerializeUtil.Serialization<GPUModeStatusData>
    {
        [JsonProperty("iGPUMode")] public GPUModeStatus IGPUMode { get; set; }
    }
}
