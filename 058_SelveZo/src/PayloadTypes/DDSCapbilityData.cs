using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class DDSCapbilityData : Evritra.VantageService.Utilities.SerializeUtil.Serialization<DDSCapbilityData>
    {
        [JsonProperty("isSupported")] public bool IsSupported { get; set; }
        [JsonProperty("usingDGpu")] public bool UsingDGpu { get; set; }
        [JsonProperty("hasExternalDisplay")] public bool HasExternalDisplay { get; set; }
        [JsonProperty("renderingModeId")] public int RenderingModeId { get; set; }
    }
}
