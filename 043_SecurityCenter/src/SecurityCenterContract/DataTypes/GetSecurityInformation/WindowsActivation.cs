/*
 * Activation flag, nullable so the JSON can carry null as well as true or false.
 */
using Newtonsoft.Json;

namespace SecurityCenterContract.DataTypes.GetSecurityInformation
{
    public class WindowsActivation
    {
        [JsonProperty("isActivated")]
        public bool? IsActivated { get; set; }
    }
}
