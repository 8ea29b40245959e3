/*
 * Request envelope with a method name and a payload, both serialized as plain strings.
 */
using Newtonsoft.Json;

namespace Evritra.LdeApi.Core.JsonObjects
{
    [JsonObject]
    public class Request
    {
        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }
    }
}
