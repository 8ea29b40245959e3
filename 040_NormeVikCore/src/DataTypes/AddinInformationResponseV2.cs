/*
 * Adds an isUserAdmin flag to the add-in response and keeps both inherited keys.
 */
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public sealed class AddinInformationResponseV2 : AddinInformationResponse
    {
        [JsonProperty("isUserAdmin")]
        public bool IsUserAdmin { get; set; }
    }
}
