/*
 * Serializable payload with one integer that its JsonProperty attribute maps to the JSON name
 * "duration"; the empty constructor leaves Duration at 0 until it is set.
 */
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.SystemManagement.PrecisionTouchpad
{
    [ExcludeFromCodeCoverage]
    public class GetSystemChangePayload : Serialization<GetSystemChangePayload>
    {
        public GetSystemChangePayload()
        {
        }

        [JsonProperty("duration")]
        public int Duration { get; set; }
    }
}
