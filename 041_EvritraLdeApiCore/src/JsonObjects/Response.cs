/*
 * Response envelope whose Type is written as the enum member's name, not its number, under the key
 * "Type", because no JsonProperty renames it.
 */
using Evritra.LdeApi.Core.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Evritra.LdeApi.Core.JsonObjects
{
    [JsonObject]
    public class Response
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public ResponseType Type { get; set; }

        [JsonProperty("response_payload")]
        public string Payload { get; set; }
    }
}
