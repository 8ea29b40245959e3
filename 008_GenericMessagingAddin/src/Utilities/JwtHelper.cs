/*
 * Checks and reads JSON Web Tokens. IsJsonSigned imports a base64 ECC public key blob through
 * GetPublicKey and validates the token's signature, issuer and audience against it. It disposes
 * the key afterward, and any failure is logged and gives false. Decode reads the payload without
 * checking the signature and renders its claims as JSON-like text, returning an empty string on
 * failure.
 */
namespace GenericMessagingAddin.Utilities
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using Evritra.VantageService.Utilities;
    using Microsoft.IdentityModel.Tokens;
    using System.IdentityModel.Tokens.Jwt;

    public class JwtHelper
    {
        public static bool IsJsonSigned(string jsonContent, string issuer, string audience, string publicKey)
        {
            // Declared outside the try so the finally block can dispose it on every path,
            // including when validation throws.
            ECDsa eCDsa = null;
            try
            {
                eCDsa = GetPublicKey(publicKey);
                if (eCDsa == null)
                {
                    throw new Exception("public key is null.");
                }

                // Lifetime is not checked, yet the token must still carry an expiration claim;
                // issuer and audience must equal the passed values.
                TokenValidationParameters validationParameters = new TokenValidationParameters
                {
                    ValidateLifetime = false,
                    RequireExpirationTime = true,
                    RequireSignedTokens = true,
                    ValidateAudience = true,
                    ValidateIssuer = true,
                    ValidIssuer = issuer,
                    ValidAudience = audience,
                    // The key is disposed below, so the library must not cache a provider that holds it.
                    IssuerSigningKey = new ECDsaSecurityKey(eCDsa) { CryptoProviderFactory = new CryptoProviderFactory { CacheSignatureProviders = false } },
                };

                // Validate
                JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
                // int.MaxValue lifts the handler's default token size limit so large payloads are
                // not rejected for size.
                tokenHandler.MaximumTokenSizeInBytes = int.MaxValue;
                // ValidateToken throws on any failed check, which lands in the catch and yields
                // false.
                return tokenHandler.ValidateToken(jsonContent, validationParameters, out SecurityToken validatedToken).Identity.IsAuthenticated;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while IsJsonSigned. ErrMsg:" + ex.Message);
            }
            finally
            {
                eCDsa?.Dispose();
            }

            return false;
        }

        public static string Decode(string tokenContent)
        {
            try
            {
                var tokenHandler = new JwtSecurityTokenHandler();
                tokenHandler.MaximumTokenSizeInBytes = int.MaxValue;
                var token = tokenHandler.ReadJwtToken(tokenContent);
                // Example: a payload with iss "a" and exp 100 becomes {, then "iss":"a", then
                // "exp":100, then }, each on its own line. String values are wrapped in quotes and
                // other values use their default string form.
                var payloadText = "{" + Environment.NewLine;
                var items = token.Payload.ToArray();
                for (int i = 0; i < items.Length; i++)
                {
                    var item = items[i];
                    object value = item.Value;
                    if (item.Value is string)
                    {
                        value = string.Format("\"{0}\"", item.Value);
                    }

                    payloadText += string.Format("\"{0}\":{1}", item.Key, value);
                    // A comma follows every claim except the last, so an empty payload gives just
                    // the braces on two lines.
                    if (i != items.Length - 1)
                    {
                        payloadText += ",";
                    }

                    payloadText += Environment.NewLine;
                }

                payloadText += "}";
                return payloadText;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while Decode. ErrMsg:" + ex.Message);
            }

            return string.Empty;
        }

        private static ECDsa GetPublicKey(string publicKey)
        {
            try
            {
                // A bad base64 string or blob throws, is logged and gives null, which IsJsonSigned
                // turns into false. The CngKey is disposed by the using, while the returned
                // ECDsaCng belongs to the caller to dispose.
                using (CngKey cngKey = CngKey.Import(Convert.FromBase64String(publicKey), CngKeyBlobFormat.EccPublicBlob))
                {
                    var ecDsa = new ECDsaCng(cngKey)
                    {
                        HashAlgorithm = CngAlgorithm.ECDsaP384,
                    };
                    return ecDsa;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while GetPublicKey. ErrMsg:" + ex.Message);
            }

            return null;
        }
    }
}
