/*
 * Manages one user session's tokens against a backend reached over HTTP.
 * ExchangeAndStoreUdsTokenAsync posts a wust value and a client id to the exchange endpoint, then
 * stores the refresh token from the reply. FetchTokenResponseAsync later posts that stored token
 * to the refresh endpoint, stores the refresh token it gets back and returns the new set. The
 * credential entry is the state shared between calls and instances, so one TokenManager can
 * refresh or remove a session that another one started. IsUserSessionActive and RemoveToken work
 * only on that entry and make no network call.
 */
using GarneVel.VirtualExpertAddin.Common;
using GarneVel.VirtualExpertAddin.PayloadTypes.UserSessionContract;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace GarneVel.VirtualExpertAddin.Utils
{
    /// <summary>
    /// Keeps only the refresh token in the credential store under EvritraVEScheduler and gets
    /// access tokens from the BFF service when they are needed.
    /// </summary>
    public class TokenManager
    {
        /// <summary>
        /// Both endpoints are relative and resolve against BaseAddress. A base path ending in /api/
        /// gives /api/auth/refresh-token, while /api without the trailing slash drops that segment
        /// and gives /auth/refresh-token.
        /// </summary>
        private const string RefreshTokenEndpoint = "auth/refresh-token";
        private const string ExchangeUdsTokenEndpoint = "auth/exchange-token?scope=offline";
        /// <summary>
        /// Target name of the single credential entry that holds the refresh token; each write
        /// replaces the previous token.
        /// </summary>
        private const string VESchedulerAppName = "EvritraVEScheduler";

        /// <summary>
        /// Null when the base URI is null or empty; the HTTP calls then throw inside their try
        /// blocks and return null.
        /// </summary>
        private readonly HttpClient _client;
        private readonly string bffBaseUri;

        public TokenManager(string bffBaseUri)
        {
            this.bffBaseUri = bffBaseUri;
            if (!string.IsNullOrEmpty(bffBaseUri))
            {
                _client = new HttpClient();
                _client.BaseAddress = new Uri(this.bffBaseUri);
                _client.DefaultRequestHeaders.Accept.Clear();
            }
        }

        /// <summary>
        /// Returns an ErrorCode value as an int: InvalidToken when wust is missing, Unknown when
        /// the exchange gives no usable token, StorageError when storing fails, and Success
        /// otherwise.
        /// </summary>
        public async Task<int> ExchangeAndStoreUdsTokenAsync(string wust, string clientId)
        {
            if (string.IsNullOrEmpty(wust))
            {
                Logger.Debug("Invalid wust token");
                return (int)ErrorCode.InvalidToken;
            }

            UDSToken udsToken = await ExchangeUdsToken(wust, clientId);
            return StoreToken(udsToken);
        }

        public int StoreToken(UDSToken token)
        {
            // A reply without a refresh token is rejected, so the stored value is never replaced
            // by an empty one.
            if (token == null || string.IsNullOrEmpty(token.RefreshToken))
            {
                Logger.Debug("Invalid uds token");
                return (int)ErrorCode.Unknown;
            }
            var result = CredentialManagerHelper.Write(VESchedulerAppName, "VESessionToken", token.RefreshToken);
            if (result == false)
            {
                Logger.Debug("Failed to store uds token");
                return (int)ErrorCode.StorageError;
            }

            return (int)ErrorCode.Success;
        }

        public async Task<UDSToken> FetchTokenResponseAsync()
        {
            // Without a stored refresh token there is nothing to refresh, so no request is sent.
            string? refreshToken = FetchRefreshToken();
            if (refreshToken == null)
            {
                Logger.Info("FetchTokenResponseAsync refreshToken null");
                return null;
            }

            string? clientId = FetchClientId();
            // A missing client id is only logged, and the refresh still goes out with client_id
            // null. A failed setting read returns an empty string, which passes this check.
            if (clientId == null)
            {
                Logger.Info("FetchTokenResponseAsync clientId not specified");
            }
            UDSToken tokenResponse = await RefreshAccessTokenAsync(refreshToken, clientId);
            if (tokenResponse == null)
            {
                Logger.Info("FetchTokenResponseAsync tokenResponse null");
                return null;
            } 
            // The refresh token from the reply replaces the old one. The result of the store is
            // not checked, so the tokens are returned even when storing fails. A reply without a
            // refresh token leaves the old token stored.
            StoreToken(tokenResponse);
            return tokenResponse;
        }

        public async Task<string?> FetchAccessTokenAsync()
        {
            UDSToken tokenResponse = await FetchTokenResponseAsync();
            return tokenResponse?.AccessToken;
        }

        public bool RemoveToken()
        {
            try
            {
                // Helper.Delete catches its own exceptions and returns false, also when no token
                // is stored; the token counts as removed when none is left to read.
                return CredentialManagerHelper.Delete(VESchedulerAppName) || FetchRefreshToken() == null;
            }
            catch (Exception ex)
            {
                Logger.Error("TokenManager.RemoveToken failed: " + ex.Message);
                return false;
            }
        }

        public bool IsUserSessionActive()
        {
            string? token = FetchRefreshToken();
            // A session counts as active only while the stored refresh token parses as a JWT and
            // has not expired.
            return token != null && IsTokenValid(token);
        }

        private async Task<UDSToken> ExchangeUdsToken(string? wust, string? clientId)
        {
            // The anonymous object's property names become the JSON keys, giving
            // {"wust":"…","client_id":"…"}, and a null client id is sent as null.
            string serializedObject = JsonConvert.SerializeObject(new { wust = wust, client_id=clientId });

            var request = new HttpRequestMessage(HttpMethod.Post, ExchangeUdsTokenEndpoint)
            {
                Content = new StringContent(serializedObject, Encoding.UTF8, "application/json")
            };

            UDSToken accessTokenResponse;

            try
            {
                HttpResponseMessage response = await _client.SendAsync(request);
                // Any non-success status, such as 401, is logged and returns null, the same as a
                // transport error.
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Info($"TokenManager.ExchangeUdsToken result {response.StatusCode}");
                    return null;
                }
                string responseMessage = await response.Content.ReadAsStringAsync();
                accessTokenResponse = JsonConvert.DeserializeObject<UDSToken>(responseMessage);
            }
            catch (Exception ex)
            {
                Logger.Error("TokenManager.ExchangeUdsToken failed: " + ex.Message);
                return null;
            }

            return accessTokenResponse;
        }

        private string? FetchRefreshToken()
        {
            return CredentialManagerHelper.Read(VESchedulerAppName);
        }

        private string? FetchClientId()
        {
            return AddinSettingHelper.Read("veClientId");
        }

        private async Task<UDSToken> RefreshAccessTokenAsync(string refreshToken, string? clientId)
        {
            string serializedObject = JsonConvert.SerializeObject(new { refreshToken = refreshToken, client_id = clientId });

            var request = new HttpRequestMessage(HttpMethod.Post, RefreshTokenEndpoint)
            {
                Content = new StringContent(serializedObject, Encoding.UTF8, "application/json")
            };

            UDSToken accessTokenResponse;

            try
            {
                HttpResponseMessage response = await _client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Info($"TokenManager.RefreshAccessTokenAsync result {response.StatusCode}");
                    return null;
                }
                string responseMessage = await response.Content.ReadAsStringAsync();
                accessTokenResponse = JsonConvert.DeserializeObject<UDSToken>(responseMessage);
            }
            catch (Exception e)
            {
                Logger.Error("TokenManager.RefreshAccessTokenAsync failed: " + e.Message);
                return null;
            }

            return accessTokenResponse;
        }

        private bool IsTokenValid(string token)
        {
            try
            {
                // Parses the compact JWT without checking its signature. ValidTo comes from the
                // exp claim, so a token without exp gives DateTime.MinValue and counts as expired.
                // Malformed text throws and returns false below.
                var jwt = new JwtSecurityToken(token);
                return jwt.ValidTo > DateTime.UtcNow;
            } catch (Exception ex1)
            {
                Logger.Error("TokenManager.IsTokenValid failed: " + ex1.Message);
                return false;
            }
        }
    }
}
