/*
 * JSON shapes for a UDC request and its response.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.CoreAddin.ContractHandlers.UdcContract.Entity
{
    [JsonObject]
    public class UdcRequest : Serialization<UdcRequest>
    {
        [JsonProperty("targetId")]
        public string TargetId { get; set; }

        [JsonProperty("targetName")]
        public string TargetName { get; set; }

        [JsonProperty("command")]
        public string Command { get; set; }
        
        [JsonProperty("data")]
        public JToken Data { get; set; } = (JToken) string.Empty;

        // Timeout For Request (in ms)
        [JsonProperty("timeout")]
        public int Timeout { get; set; } = 60000;
    }

    [JsonObject]
    public class UdcResponse
    {
        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        [JsonProperty("responseData")]
        public string ResponseData { get; set; }
    }
}
