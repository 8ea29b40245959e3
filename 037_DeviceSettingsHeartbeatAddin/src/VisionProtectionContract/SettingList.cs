using Newtonsoft.Json;
using System.Collections.Generic;

namespace VisionProtectionContract
{
    public class SettingList
    {
        [JsonProperty("Items")]
        public List<Setting> Items { get; set; } = new List<Setting>();
    }
}
