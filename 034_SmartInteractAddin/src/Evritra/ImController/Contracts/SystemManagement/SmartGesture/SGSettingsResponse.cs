/*
 * Response payload that reads a "settingList" array into the integer-valued Setting type declared
 * beside SGSettingsRequest. The constructor starts the list empty.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.SystemManagement.SmartGesture
{
    [ExcludeFromCodeCoverage]
    [JsonObject]
    public class SGSettingsResponse : Serialization<SGSettingsResponse>
    {

        public SGSettingsResponse()
        {
            SettingList = new List<Setting>();
        }

        [JsonProperty("settingList")]
        public List<Setting> SettingList { get; set; }
    }
}
