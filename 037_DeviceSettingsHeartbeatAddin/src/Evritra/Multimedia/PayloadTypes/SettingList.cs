using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Multimedia.PayloadTypes
{
    public class SettingList
    {
        [JsonProperty("Setting")]
        public List<Setting> Setting { get; set; } = new List<Setting>();
    }
}
