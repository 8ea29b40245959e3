/*
 * JSON payload of a data collection reply, echoing the error code and message under the keys
 * lastError and lastErrorMessage.
 */
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.VirtualExpertAddin.PayloadTypes.VPPContract
{
    public class CollectDataResponse : Serialization<CollectDataResponse>
    {
        [JsonProperty("lastError")]
        public int LastError { get; set; }

        [JsonProperty("lastErrorMessage")]
        public string LastErrorMessage { get; set; }
    }
}
