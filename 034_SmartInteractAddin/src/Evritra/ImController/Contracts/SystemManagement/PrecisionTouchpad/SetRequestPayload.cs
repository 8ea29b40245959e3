/*
 * Serializable payload with one integer sent as the JSON name "status"; the empty constructor
 * leaves Status at 0 until it is set.
 */
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad
{
    [ExcludeFromCodeCoverage]
    public class SetRequestPayload : Serialization<SetRequestPayload>
    {
        public SetRequestPayload()
        {
        }

        [JsonProperty("status")]
        public int Status { get; set; }
    }
}
