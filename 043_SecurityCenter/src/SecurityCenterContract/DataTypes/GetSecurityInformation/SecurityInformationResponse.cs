/*
 * Top-level reply grouping one object per area: sign-in snapshot, Security Center products,
 * installed-software flags, VPN, Windows activation and drive encryption. Every section is a
 * reference type, so any of them can be null. Several JSON keys are shorter than the property
 * names, such as wscInfo, ioc and pwdManager.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SecurityCenterContract.DataTypes.GetSecurityInformation
{
    public sealed class SecurityInformationResponse : Serialization<SecurityInformationResponse>
    {
        [JsonProperty("securitySnapshot")]
        public SecuritySnapshot SecuritySnapshot { get; set; }
        
        [JsonProperty("wscInfo")]
        public WindowsSecurityCenterInfo WindowsSecurityCenterInfo { get; set; }

        [JsonProperty("ioc")]
        public IntelOnlineConnect Ioc { get; set; }

        [JsonProperty("vpn")]
        public Vpn Vpn { get; set; }

        [JsonProperty("pwdManager")]
        public PasswordManager PasswordManager { get; set; }

        [JsonProperty("windowsActivation")]
        public WindowsActivation WindowsActivation { get; set; }
	
        [JsonProperty("bitLocker")]
        public BitLocker BitLocker { get; set; }
    }
}
