using System.Collections.Generic;
using Newtonsoft.Json;

namespace DeviceSettingsSystemAddin.PayloadTypes.BatteryDataCollection
{
    /// <summary>
    /// Payload of Get-BatteryData: {"settingList":[{"Key","Value","Source"}]}, the shape that
    /// DeviceSettingsHeartbeatAddin reads. The list starts empty, so an unsupported system answers
    /// an empty list.
    /// </summary>
    public class BatteryDataResponse
    {
        [JsonProperty("settingList")]
        public List<Setting> SettingList { get; set; } = new List<Setting>();

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
