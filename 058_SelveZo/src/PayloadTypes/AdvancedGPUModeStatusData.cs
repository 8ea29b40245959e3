using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class AdvancedGPUModeStatusData : Evritra.VantageService.Utilities.SerializeUtil.Serialization<AdvancedGPUModeStatusData>
    {
        [JsonProperty("gpuMode")] public string GpuMode { get; set; }
    }
}
