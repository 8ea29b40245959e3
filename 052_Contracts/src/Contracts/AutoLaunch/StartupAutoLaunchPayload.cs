/*
 * Carries one boolean under the JSON key "toggleValue". A missing key deserializes as false.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Contracts.AutoLaunch
{
    public class StartupAutoLaunchPayload : Serialization<StartupAutoLaunchPayload>
    {
        [JsonProperty(PropertyName = "toggleValue")]
        public bool ToggleValue { get; set; }
    }
}
