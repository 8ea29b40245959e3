/*
 * VPN section with installed and enabled flags; data usage and plan are carried as strings, not
 * numbers.
 */
using Newtonsoft.Json;

namespace SecurityCenterContract.DataTypes.GetSecurityInformation
{
    public class Vpn
    {
        [JsonProperty("isInstalled")]
        public bool IsInstalled { get; set; }

        [JsonProperty("isEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("dataUsage")]
        public string DataUsage { get; set; }

        [JsonProperty("dataPlan")]
        public string DataPlan { get; set; }
    }
}
