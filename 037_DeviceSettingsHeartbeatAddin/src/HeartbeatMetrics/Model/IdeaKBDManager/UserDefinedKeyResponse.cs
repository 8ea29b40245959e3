using Newtonsoft.Json;
using System.Collections.Generic;

namespace HeartbeatMetrics.Model.IdeaKBDManager
{
    public class UserDefinedKeyResponse
    {
        [JsonProperty("Support")]
        public string Support { get; set; }

        [JsonProperty("SettingList")]
        public List<UserDefinedKeySettingList> SettingList { get; set; } = new List<UserDefinedKeySettingList>();
    }
}
