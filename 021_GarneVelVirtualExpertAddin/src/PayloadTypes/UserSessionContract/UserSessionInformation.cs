/*
 * Session setup data in camelCase JSON: a service base URI, a wust value and a client id, which
 * are the inputs that TokenManager's constructor and token exchange take.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.VirtualExpertAddin.PayloadTypes.UserSessionContract
{
    public class UserSessionInformation : Serialization<UserSessionInformation>
    {
        [JsonProperty("veBffBaseUri")]
        public string VeBffBaseUri { get; set; }

        [JsonProperty("wust")]
        public string Wust { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }
    }
}
