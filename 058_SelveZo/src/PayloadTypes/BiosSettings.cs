using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class BiosSettings : Evritra.VantageService.Utilities.SerializeUtil.Serialization<BiosSettings>
    {
        [JsonProperty("commandStatus")] public bool CommandStatus { get; set; }
        [JsonProperty("fnCtrlSwaped")] public bool FnCtrlSwaped { get; set; }
        [JsonProperty("superBoostEnabled")] public bool SuperBoostEnabled { get; set; }
        [JsonProperty("passwordState")] public bool PasswordState { get; set; }
    }
}
