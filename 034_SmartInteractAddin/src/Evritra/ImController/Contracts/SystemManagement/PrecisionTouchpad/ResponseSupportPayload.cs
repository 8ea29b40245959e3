/*
 * Payload holding a list of string key/value settings, from which Support() decides support.
 * Support() is true only when some entry has Key exactly "Supported" and Value exactly "1",
 * compared case-sensitively.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad
{
    [ExcludeFromCodeCoverage]
    [JsonObject]
    public class ResponseSupportPayload : Serialization<ResponseSupportPayload>
    {

        public ResponseSupportPayload()
        {
            // Starting with an empty list lets Support() run on a freshly built instance and
            // return false.
            SettingList = new List<Setting>();
        }

        [JsonProperty("settingList")]
        public List<Setting> SettingList { get; set; }

        public bool Support()
        {
            var ret = false;
            // Example: a list holding only {Key "Supported", Value "true"} gives false, because
            // the value must be the text "1".
            if (null != SettingList.Find((setting) => { return setting.Key == "Supported" && setting.Value == "1"; }))
            {
                ret = true;
            }
            return ret;
        }
    }

    [ExcludeFromCodeCoverage]
    public class Setting
    {
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
