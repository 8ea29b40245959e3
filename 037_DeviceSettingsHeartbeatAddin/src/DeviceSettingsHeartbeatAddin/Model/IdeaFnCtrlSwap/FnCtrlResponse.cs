using Newtonsoft.Json;

namespace DeviceSettingsHeartbeatAddin.Model.IdeaFnCtrlSwap
{
    public class FnCtrlResponse
    {
        [JsonProperty("Support")]
        public bool Support { get; set; }

        [JsonProperty("Status")]
        public int Status { get; set; }
    }
}
