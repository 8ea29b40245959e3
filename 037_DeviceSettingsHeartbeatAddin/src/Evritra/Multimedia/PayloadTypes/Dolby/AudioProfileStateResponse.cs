using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Multimedia.PayloadTypes.Dolby
{
    public class AudioProfileStateResponse
    {
        [JsonProperty("SettingList")]
        public List<SettingList> SettingList { get; set; } = new List<SettingList>();
    }
}
