using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Power
{
    public class PowerSettingsRequest
    {
        [JsonProperty("UISupportGeekMode")]
        public bool? UISupportGeekMode { get; set; }

        [JsonProperty("ItsMode")]
        public ItsModeType? ItsMode { get; set; }

        [JsonProperty("IsAutoTransitionEnabled")]
        public bool? IsAutoTransitionEnabled { get; set; }
    }
}
