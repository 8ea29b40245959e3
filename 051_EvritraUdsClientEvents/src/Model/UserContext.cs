/*
 * Holds two anonymous user identifiers for JSON. The hashed account id is written under the name
 * anonymousUserAccountId, and null values are omitted.
 */
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Model
{
    public class UserContext
    {
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("generatedAnonymousUserId")]
        public string GeneratedAnonymousUserId { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("anonymousUserAccountId")]
        public string UserAccountIdHashed { get; set; }
    }
}
