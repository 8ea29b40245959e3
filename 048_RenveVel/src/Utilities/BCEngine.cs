/*
 * Encrypts and decrypts strings with a BouncyCastle asymmetric block cipher wrapped in PKCS#1
 * encoding. Text becomes bytes through the Encoding given to the constructor, and ciphertext
 * travels as Base64. Both public methods send their bytes, with a direction flag, to
 * BouncyCastleCrypto, and turn a null result into an empty string.
 */
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;

namespace RenveVel.Utilities
{
    public partial class BCEngine
    {
        readonly Encoding _encoding;
        readonly IAsymmetricBlockCipher _blockCipher;

        Pkcs1Encoding _engine;

        public BCEngine(IAsymmetricBlockCipher blockCipher, Encoding encoding)
        {
            _blockCipher = blockCipher;
            _engine = new Pkcs1Encoding(_blockCipher);

            _encoding = encoding;
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="plain">明文</param>
        public string Encrypt(string plain, string key)
        {
            var encryptResult = string.Empty;
            // true selects encryption; a null plain makes GetBytes throw before any cipher work.
            var result = BouncyCastleCrypto(true, _encoding.GetBytes(plain), key);
            if (result != null)
            {
                encryptResult = System.Convert.ToBase64String(result);
            }
            return encryptResult;
        }

        /// <summary>
        /// 解密
        /// </summary>
        public string Decrypt(string cipher, string key)
        {
            var decryptResult = string.Empty;
            // Invalid Base64 throws FormatException here. The decrypted bytes are read back with
            // the same Encoding, so the encrypting side must use it too.
            var result = BouncyCastleCrypto(false, System.Convert.FromBase64String(cipher), key);
            if (result != null)
            {
                decryptResult = _encoding.GetString(result);
            }

            return decryptResult;
        }
    }
}
