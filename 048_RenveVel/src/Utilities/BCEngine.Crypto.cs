using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace RenveVel.Utilities
{
    public partial class BCEngine
    {
        /// <summary>
        /// Runs the PKCS#1 engine over the data block by block: encrypting with a public key
        /// (base64 DER SubjectPublicKeyInfo, PEM armour allowed), decrypting with a private key
        /// (base64 PKCS#8 or PKCS#1). Null when the key or the data is refused.
        /// </summary>
        private byte[] BouncyCastleCrypto(bool forEncrypt, byte[] data, string key)
        {
            try
            {
                byte[] keyBytes = Convert.FromBase64String(StripPemArmour(key));
                AsymmetricKeyParameter keyParameter = forEncrypt
                    ? PublicKeyFactory.CreateKey(keyBytes)
                    : PrivateKeyFactory.CreateKey(keyBytes);
                _engine.Init(forEncrypt, keyParameter);

                int blockSize = _engine.GetInputBlockSize();
                var output = new List<byte>();
                for (int offset = 0; offset < data.Length; offset += blockSize)
                {
                    output.AddRange(_engine.ProcessBlock(data, offset, Math.Min(blockSize, data.Length - offset)));
                }
                return output.ToArray();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"BouncyCastleCrypto failed: {ex.Message}");
                return null;
            }
        }

        private static string StripPemArmour(string key)
        {
            var lines = new List<string>();
            foreach (string line in key.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!line.StartsWith("-----"))
                {
                    lines.Add(line.Trim());
                }
            }
            return string.Concat(lines);
        }
    }
}
