using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class BiosFunction : Evritra.VantageService.Utilities.SerializeUtil.Serialization<BiosFunction>
    {
        [JsonProperty("secureWipe")] public bool SecureWipe { get; set; }
        [JsonProperty("setupUtility")] public bool SetupUtility { get; set; }
        [JsonProperty("interruptMenu")] public bool InterruptMenu { get; set; }
        [JsonProperty("biosAssistant")] public bool BiosAssistant { get; set; }
        [JsonProperty("logoDIY")] public bool LogoDIY { get; set; }
    }
}
