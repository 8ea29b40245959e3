/*
 * Payload that pairs a support flag with an integer status, mapped to the JSON names "support" and
 * "status".
 */
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad
{
    [ExcludeFromCodeCoverage]
    public class ResponsePayload : Serialization<ResponsePayload>
    {
        /// <summary>
        /// There is no parameterless constructor, so Newtonsoft.Json binds the JSON values to these
        /// parameters by name when deserializing.
        /// </summary>
        public ResponsePayload(bool support, int status)
        {
            Support = support;
            Status = status;
        }

        [JsonProperty("support")]
        public bool Support { get; set; }
        [JsonProperty("status")]
        public int Status { get; set; }
    }
}
