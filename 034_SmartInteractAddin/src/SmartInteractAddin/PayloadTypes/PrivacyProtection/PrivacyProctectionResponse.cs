/*
 * Response payload that returns the same key/integer `Setting` list as the request, plus event
 * arguments that wrap such a response.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SmartInteractAddin.PayloadTypes.PrivacyProtection
{
    [ExcludeFromCodeCoverage]
    [JsonObject]
    public class PrivacyProtectionResponse : Serialization<PrivacyProtectionResponse>
    {
        public PrivacyProtectionResponse()
        {
            // A JSON body without `settingList` leaves this empty list in place instead of null.
            SettingList = new List<Setting>();
        }

        [JsonProperty("settingList")]
        public List<Setting> SettingList { get; set; }
    }

    public class CVShutterUpdateEventArgs : Serialization<CVShutterUpdateEventArgs>
    {
        /// <summary>
        /// This property has no JsonProperty attribute, so Newtonsoft writes it under its own name,
        /// `updateData`.
        /// </summary>
        public PrivacyProtectionResponse updateData { get; set; }
    }
}
