/*
 * JSON section holding a single installed flag under isInstalled.
 */
using Newtonsoft.Json;

namespace SecurityCenterContract.DataTypes.GetSecurityInformation
{
    public class PasswordManager
    {
        [JsonProperty("isInstalled")]
        public bool IsInstalled { get; set; }
    }
}
