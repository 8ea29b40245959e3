using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Evritra.VantageService.Utilities.CryptographyUtil
{
    /// <summary>
    /// RSA encryption of text of any length with a public key in XML form.
    /// </summary>
    public static class RsaHelper
    {
        /// <summary>
        /// Encrypts the UTF-8 text block by block (OAEP padding) and returns the blocks joined, as Base64.
        /// </summary>
        public static string Encrypt(string text, string publicKeyXml, int keySize)
        {
            using (var rsa = new RSACryptoServiceProvider(keySize))
            {
                rsa.FromXmlString(publicKeyXml);
                byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                int block = rsa.KeySize / 8 - 42;
                using (var output = new MemoryStream())
                {
                    for (int offset = 0; offset < data.Length; offset += block)
                    {
                        byte[] chunk = new byte[Math.Min(block, data.Length - offset)];
                        Array.Copy(data, offset, chunk, 0, chunk.Length);
                        byte[] encrypted = rsa.Encrypt(chunk, true);
                        output.Write(encrypted, 0, encrypted.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }
    }
}
