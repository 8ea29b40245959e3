/*
 * Wraps a single integer ability value, serialized under the JSON key ability.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartDisplayAddin
{
    [Newtonsoft.Json.JsonObject]
    public class SmartAntennaAbilityResponse : Serialization<SmartAntennaAbilityResponse>
    {
        [Newtonsoft.Json.JsonProperty("ability")]
        public int Ability { get; set; }
    }
}
