/*
 * Request payload that carries a list of settings under "settingList". Each setting pairs a string
 * key with an integer value.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.SystemManagement.SmartGesture
{
    [ExcludeFromCodeCoverage]
    public class SGSettingsRequest : Serialization<SGSettingsRequest>
    {
        public SGSettingsRequest()
        {
             SettingList = new List <Setting>();
        }

        [JsonProperty("settingList")]
        public List<Setting> SettingList { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class Setting
    {
        /// <summary>
        /// Unlike the touchpad Setting, Value here is an int, and both JSON names start with a
        /// capital letter.
        /// </summary>
        [JsonProperty("Key")]
        public string Key { get; set; }
        [JsonProperty("Value")]
        public int Value { get; set; }
    }
}
