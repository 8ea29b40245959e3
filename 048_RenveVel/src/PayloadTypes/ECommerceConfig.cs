/*
 * JSON payload of four strings: token, key, route and targetUrl. Newtonsoft's JsonProperty binds
 * each to the lower-camel JSON key of the same name.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace RenveVel.PayloadTypes
{
    public class ECommerceConfig : Serialization<ECommerceConfig>
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("route")]
        public string Route { get; set; }

        [JsonProperty("targetUrl")]
        public string TargetUrl { get; set; }
    }
}
