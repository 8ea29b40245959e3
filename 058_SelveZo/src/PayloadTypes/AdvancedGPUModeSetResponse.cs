using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class AdvancedGPUModeSetResponse : Evritra.VantageService.Utilities.SerializeUtil.Serialization<AdvancedGPUModeSetResponse>
    {
        [JsonProperty("result")] public bool Result { get; set; }
    }
}
