/*
 * Token set received from the exchange and refresh endpoints, mapped from camelCase JSON.
 * TokenManager stores only RefreshToken, hands callers AccessToken, and checks expiry by parsing
 * the stored refresh token.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.VirtualExpertAddin.PayloadTypes.UserSessionContract
{
    public class UDSToken : Serialization<UDSToken>
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("expiresIn")]
        public int ExpiresIn { get; set; }

        [JsonProperty("refreshExpiresIn")]
        public int RefreshExpiresIn { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("tokenType")]
        public string TokenType { get; set; }

        [JsonProperty("idToken")]
        public string IDToken { get; set; }
    }
}
