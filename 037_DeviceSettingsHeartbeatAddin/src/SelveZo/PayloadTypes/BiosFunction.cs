using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public class BiosFunction
    {
        [JsonProperty("SecureWipe")]
        public bool SecureWipe { get; set; }

        [JsonProperty("SetupUtility")]
        public bool SetupUtility { get; set; }

        [JsonProperty("InterruptMenu")]
        public bool InterruptMenu { get; set; }

        [JsonProperty("BiosAssistant")]
        public bool BiosAssistant { get; set; }

        [JsonProperty("LogoDIY")]
        public bool LogoDIY { get; set; }
    }
}
