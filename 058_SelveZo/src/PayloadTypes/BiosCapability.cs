using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class BiosCapability : Evritra.VantageService.Utilities.SerializeUtil.Serialization<BiosCapability>
    {
        [JsonProperty("commandStatus")] public bool CommandStatus { get; set; }
        [JsonProperty("supportSuperMode")] public bool SupportSuperMode { get; set; }
        [JsonProperty("supportGPUMode")] public uint SupportGPUMode { get; set; }
        [JsonProperty("supportFnCtrlSwap")] public bool SupportFnCtrlSwap { get; set; }
    }
}
