using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Evritra.Uds.ClientEvents.Utilities
{
    /// <summary>
    /// Contains helpful functions for creating and managing jwt tokens, mainly policy.
    /// </summary>
    public class JwtUtility
    {
        /// <summary>
        /// Validates the JWT token using the supplied base64 encoded public key
        /// to validate the 3rd part of the token, the signature.
        /// </summary>
        /// <param name="token">Token to validate.</param>
        /// <param name="base64EncodedPublicKey">Public key used for validating the signature.</param>
        /// <returns>True if signature is valid, else false.</returns>
        public static bool ValidateEcdsaJwtSignature(string token, string base64EncodedPublicKey)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(base64EncodedPublicKey))
                {
                    // This throw is caught below, so a missing key simply fails validation and
                    // returns false.
                    throw new ArgumentNullException($"{nameof(base64EncodedPublicKey)}", "Public key cannot be null or empty");
                }

                // Split the token into its three parts
                (string HeaderB64, string PayloadB64, string SignatureB64) parts = GetJwtParts(token);

                // Convert signature from base64url to normal base64
                byte[] signatureBytes = StringUtility.Base64UrlDecode(parts.SignatureB64);

                // Create a byte array from the first 2 parts joined by the dot separator
                string payload = parts.HeaderB64 + "." + parts.PayloadB64;
                // The signature covers the header and payload exactly as they appear in the token
                // text, joined by a dot, before any decoding.
                byte[] payloadBytes = Encoding.UTF8.GetBytes(payload);

                // Ensure public key is a valid base64 string
                Convert.FromBase64String(base64EncodedPublicKey);

                // Grab us our public key
                // https://stackoverflow.com/questions/51166803/verifying-ecdsa-with-systems-security-cryptography-in-c-sharp-only-gives-keyve
                using (CngKey xCng = ConvertX509DerPublicKeyToCng(base64EncodedPublicKey))
                // Create our key for verification
                using (var ecd = new ECDsaCng(xCng))
                {
                    // Validate
                    var sha384Result = ecd.VerifyData(payloadBytes, signatureBytes, HashAlgorithmName.SHA384);
                    // Both hashes are tried, so the signature may be made with either SHA-384 or
                    // SHA-256.
                    var sha256Result = ecd.VerifyData(payloadBytes, signatureBytes, HashAlgorithmName.SHA256);

                    // Every error, from a malformed token to a bad key, ends as false and nothing is
                    // thrown.
                    return sha384Result || sha256Result;
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch
            {
                // eat
            }
#pragma warning restore CA1031 // Do not catch general exception types

            return false;
        }

        // Split the provided JWT as parts expected of a JWT token.
        private static (string HeaderB64, string PayloadB64, string SignatureB64) GetJwtParts(string jwt)
        {
            // A null or blank token and a wrong part count both throw, and the caller turns that
            // into a false result.
            if (string.IsNullOrWhiteSpace(jwt))
            {
                throw new ArgumentException("provided JWT is null or empty");
            }

            string[] split = jwt.Split('.');

            if (split.Length != 3)
            {
                throw new ArgumentException("JWT does not meet expectations of having 3 parts seperated by . character");
            }

            return (split[0], split[1], split[2]);
        }

        // Converts a x509 public key to an instance of CNG key able to be
        // used for validation.
        //
        // See this top answer on stack overflow and convert this to C#
        // https://stackoverflow.com/a/20819100/330506
        //
        // Great tool at site below. Use this site to validate values we are producing.
        // https://lapo.it/asn1js/#
        //
        private static CngKey ConvertX509DerPublicKeyToCng(string x509DerPublicKeyBase64)
        {
            // The cng expects our key in this format
            byte[] cngBlobPrefix = new byte[] { 0x45, 0x43, 0x53, 0x33, 0x30, 0x00, 0x00, 0x00 };
            // Only keys whose DER encoding starts with this exact header are accepted; any other
            // key type or curve is rejected.
            byte[] xPrefixExpectation = Convert.FromBase64String("MHYwEAYHKoZIzj0CAQYFK4EEACIDYgAE"); // This is the expected prefix for a 384 key (96)
            byte[] xFromCert = Convert.FromBase64String(x509DerPublicKeyBase64);

            // Ensure the supplied key matches the expected prefix. If the key is differnet size this will need
            // to also change.
            if (!xFromCert.Take(xPrefixExpectation.Length).SequenceEqual(xPrefixExpectation))
            {
                // Fails before copying, so a short or foreign key never reaches BlockCopy with a
                // wrong offset.
                throw new InvalidOperationException("Provided x509 public key does not match expected prefix. Maybe a different size like 256");
            }

            // Create a new byte array that contains the eight byte cng prefix, and the public key payload
            int publicKeyLength = 96; // the 96 bytes of the public key after the prefix
            // The blob is the 8-byte header plus 96 bytes of key data, so 104 bytes in all.
            byte[] cngKeyBlob = new byte[cngBlobPrefix.Length + publicKeyLength];

            // Copy the prefix bytes CNG expects
            Buffer.BlockCopy(cngBlobPrefix, 0, cngKeyBlob, 0, cngBlobPrefix.Length);

            // Copy the 96 bytes after the prefix that hold the public key
            Buffer.BlockCopy(xFromCert, xPrefixExpectation.Length, cngKeyBlob, cngBlobPrefix.Length, publicKeyLength);

            // An input longer than the expected header plus 96 bytes has its extra bytes ignored;
            // a shorter one makes BlockCopy throw.
            return CngKey.Import(cngKeyBlob, CngKeyBlobFormat.EccPublicBlob);
        }
    }
}
