using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Power
{
    public class PowerSettingsResponse
    {
        [JsonProperty("ErrorCode")]
        public int? ErrorCode { get; set; }

        [JsonProperty("ItsMode")]
        public ItsModeType? ItsMode { get; set; }

        [JsonProperty("ItsVersion")]
        public string ItsVersion { get; set; }

        [JsonProperty("DispatcherVersion")]
        public string DispatcherVersion { get; set; }

        [JsonProperty("SupportedMmcMode")]
        public SupportedMmcModeType? SupportedMmcMode { get; set; }

        [JsonProperty("WorkingDriver")]
        public string WorkingDriver { get; set; }
    }
}
