/*
 * Sign-in settings. The fingerprint and face flags are nullable and can be sent as null, while the
 * password flag is always true or false.
 */
using Newtonsoft.Json;

namespace SecurityCenterContract.DataTypes.GetSecurityInformation
{
    public sealed class SecuritySnapshot
    {
        [JsonProperty("fingerPrintEnabled")]
        public bool? FingerPrintEnabled { get; set; }

        [JsonProperty("facialIdEnabled")]
        public bool? FacialIdEnabled { get; set; }

        [JsonProperty("systemPasswordSetted")]
        public bool SystemPasswordSetted { get; set; }
    }
}
