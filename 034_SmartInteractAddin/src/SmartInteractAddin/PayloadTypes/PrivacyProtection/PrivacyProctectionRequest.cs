/*
 * Request payload that carries a list of key/integer settings. Its `Setting` entry type is shared
 * with the response in the same namespace.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SmartInteractAddin.PayloadTypes.PrivacyProtection
{
    [ExcludeFromCodeCoverage]
    public class PrivacyProtectionRequest : Serialization<PrivacyProtectionRequest>
    {
        public PrivacyProtectionRequest()
        {
            // With the list created up front, a request built in code can be filled without a null
            // check, and one deserialized without `settingList` keeps an empty list.
            SettingList = new List<Setting>();
        }

        [JsonProperty("settingList")]
        public List<Setting> SettingList { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class Setting
    {
        /// <summary>
        /// The wire names are capitalised ("Key", "Value"), unlike the camel-case `settingList`
        /// key.
        /// </summary>
        [JsonProperty("Key")]
        public string Key { get; set; }

        [JsonProperty("Value")]
        public int Value { get; set; }
    }
}
