using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Multimedia.PayloadTypes.Microphone
{
    public class MicrophoneSettingsResponse
    {
        [JsonProperty("SettingList")]
        public List<SettingList> SettingList { get; set; } = new List<SettingList>();
    }
}
