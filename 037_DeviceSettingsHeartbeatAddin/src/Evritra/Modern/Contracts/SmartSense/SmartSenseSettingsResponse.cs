using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Modern.Contracts.SmartSense
{
    public class SmartSenseSettingsResponse
    {
        public class Setting
        {
            [JsonProperty("key")]
            public string Key { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }

        [JsonProperty("SettingList")]
        public List<Setting> SettingList { get; set; } = new List<Setting>();
    }
}
