using Newtonsoft.Json;
using System.Collections.Generic;

namespace HeartbeatMetrics.Model.IdeaKBDManager
{
    public class UserDefinedKeySettingList
    {
        [JsonProperty("Settings")]
        public List<UserDefinedKeySetting> Settings { get; set; } = new List<UserDefinedKeySetting>();
    }
}
