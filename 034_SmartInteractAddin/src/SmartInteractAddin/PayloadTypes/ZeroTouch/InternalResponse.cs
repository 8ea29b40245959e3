/*
 * Internal reply envelope with an integer error code, an error text and a string payload.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace SmartInteractAddin.PayloadTypes.ZeroTouch
{
    [ExcludeFromCodeCoverage]
    [JsonObject]
    public class InternalResponse : Serialization<InternalResponse>
    {
        /// <summary>
        /// Plain fields. An unset ErrorCode stays at the int default of 0.
        /// </summary>
        [JsonProperty("ErrorCode")]
        public int ErrorCode;

        [JsonProperty("ErrorDesc")]
        public string ErrorDesc;

        [JsonProperty("Payload")]
        public string Payload;
    }
}
