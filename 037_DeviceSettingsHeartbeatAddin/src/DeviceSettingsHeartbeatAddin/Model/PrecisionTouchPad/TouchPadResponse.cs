using Newtonsoft.Json;

namespace DeviceSettingsHeartbeatAddin.Model.PrecisionTouchPad
{
    public class TouchPadResponse
    {
        [JsonProperty("Support")]
        public bool Support { get; set; }

        [JsonProperty("Status")]
        public int Status { get; set; }
    }
}
