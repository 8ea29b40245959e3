// Stand-in for Windows' CNG ECDSA (System.Core's ECDsaCng, CngKey, CngKeyBlobFormat, CngAlgorithm), which
// Mono declares but does not implement: the members 008's JwtHelper calls to check CMS digests. The types
// sit in JwtHelper's own namespace, which C# searches before the namespaces its usings bring, so JwtHelper
// reaches them unchanged. A key is imported from an ECCPUBLICBLOB (magic, key length, X, Y); VerifyHash
// checks an r|s signature on the NIST curve of that length with BouncyCastle; HashData and ExportParameters
// serve the token library's hashing and key id.
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;

namespace GenericMessagingAddin.Utilities
{
    public sealed class CngKeyBlobFormat
    {
        public static CngKeyBlobFormat EccPublicBlob { get; } = new CngKeyBlobFormat();
    }

    public sealed class CngAlgorithm
    {
        public static CngAlgorithm ECDsaP384 { get; } = new CngAlgorithm();
    }

    public sealed class CngKey : IDisposable
    {
        internal ECPublicKeyParameters PublicKey;
        internal int Length;

        public static CngKey Import(byte[] keyBlob, CngKeyBlobFormat format)
        {
            int length = BitConverter.ToInt32(keyBlob, 4);
            if (keyBlob.Length != 8 + 2 * length)
            {
                throw new ArgumentException("not an ECC public key blob");
            }
            var curve = NistNamedCurves.GetByName(length == 66 ? "P-521" : "P-" + length * 8);
            var point = curve.Curve.CreatePoint(new BigInteger(1, keyBlob, 8, length), new BigInteger(1, keyBlob, 8 + length, length));
            return new CngKey { PublicKey = new ECPublicKeyParameters(point, new ECDomainParameters(curve)), Length = length };
        }

        /// <summary>The key lives in managed memory here: nothing to release.</summary>
        public void Dispose()
        {
        }
    }

    public sealed class ECDsaCng : ECDsa
    {
        private readonly CngKey _key;

        public ECDsaCng(CngKey key)
        {
            _key = key;
            KeySizeValue = key.PublicKey.Parameters.Curve.FieldSize;
        }

        public CngAlgorithm HashAlgorithm { get; set; }

        public override bool VerifyHash(byte[] hash, byte[] signature)
        {
            if (signature?.Length != 2 * _key.Length)
            {
                return false;
            }
            var signer = new ECDsaSigner();
            signer.Init(false, _key.PublicKey);
            return signer.VerifySignature(hash, new BigInteger(1, signature, 0, _key.Length), new BigInteger(1, signature, _key.Length, _key.Length));
        }

        public override ECParameters ExportParameters(bool includePrivateParameters)
        {
            return new ECParameters
            {
                Curve = ECCurve.CreateFromFriendlyName("nistP" + KeySizeValue),
                Q = new ECPoint { X = _key.PublicKey.Q.AffineXCoord.GetEncoded(), Y = _key.PublicKey.Q.AffineYCoord.GetEncoded() }
            };
        }

        protected override byte[] HashData(byte[] data, int offset, int count, HashAlgorithmName hashAlgorithm)
        {
            using (var hash = System.Security.Cryptography.HashAlgorithm.Create(hashAlgorithm.Name))
            {
                return hash.ComputeHash(data, offset, count);
            }
        }

        public override byte[] SignHash(byte[] hash)
        {
            throw new NotSupportedException("an imported public key only verifies");
        }
    }
}
