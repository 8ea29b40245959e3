/*
 * Response for the get-settings command, as a flat map from setting name to string value.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SmartInteractAddin.PayloadTypes.ZeroTouch
{
    [ExcludeFromCodeCoverage]
    [JsonObject]
    public class GetSettingsResponse : Serialization<GetSettingsResponse>
    {
        public GetSettingsResponse()
        {
            // Newtonsoft keeps this instance when `settingList` is absent, so readers get an empty
            // map rather than null.
            SettingList = new Dictionary<string, string>();
        }

        [JsonProperty("settingList")]
        public Dictionary<string, string> SettingList { get; set; }
    }
}
