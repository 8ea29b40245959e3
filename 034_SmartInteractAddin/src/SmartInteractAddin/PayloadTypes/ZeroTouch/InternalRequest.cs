/*
 * Internal command envelope: a command name plus a string payload.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace SmartInteractAddin.PayloadTypes.ZeroTouch
{
    [ExcludeFromCodeCoverage]
    [JsonObject]
    public class InternalRequest : Serialization<InternalRequest>
    {
        /// <summary>
        /// Public fields, not properties. Newtonsoft serializes them through the JsonProperty
        /// attributes all the same.
        /// </summary>
        [JsonProperty("Command")]
        public string Command;

        [JsonProperty("Payload")]
        public string Payload;
    }
}
