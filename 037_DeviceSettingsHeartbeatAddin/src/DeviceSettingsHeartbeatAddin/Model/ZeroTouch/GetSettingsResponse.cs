/*
 * Deserialization target for a reply whose "settingList" maps setting names to string values.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeviceSettingsHeartbeatAddin.Model.ZeroTouch
{
    [JsonObject]
    public class GetSettingsResponse : Serialization<GetSettingsResponse>
    {
        /// <summary>
        /// A freshly constructed instance holds an empty map rather than null.
        /// </summary>
        public GetSettingsResponse()
        {
            SettingList = new Dictionary<string, string>();
        }

        [JsonProperty(PropertyName = "settingList")]
        public Dictionary<string, string> SettingList { get; set; }
    }
}
