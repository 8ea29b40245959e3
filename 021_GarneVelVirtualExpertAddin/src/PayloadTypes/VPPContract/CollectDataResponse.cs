/*
 * Outcome of a data collection run: an integer error code and its message, serialized as lastError
 * and lastErrorMessage.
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
