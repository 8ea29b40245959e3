using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeviceSettingsHeartbeatAddin.Model.PrivacyProtection
{
    public class PrivacyProtectionResponse
    {
        [JsonProperty("SettingList")]
        public List<Setting> SettingList { get; set; } = new List<Setting>();
    }
}
