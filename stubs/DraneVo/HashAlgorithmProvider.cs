// Stand-in for the Windows Runtime type Windows.Security.Cryptography.Core.HashAlgorithmProvider (Windows only), used by 028_DraneVo.
// Hashes with .NET's algorithm of the same name.
using System.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography.Core
{
    public sealed class HashAlgorithmProvider
    {
        private readonly string _name;

        private HashAlgorithmProvider(string name) { _name = name; }

        public static HashAlgorithmProvider OpenAlgorithm(string algorithm) => new HashAlgorithmProvider(algorithm);

        /// <summary>
        /// Length in bytes of a hash of this algorithm.
        /// </summary>
        public uint HashLength
        {
            get
            {
                using (HashAlgorithm algorithm = HashAlgorithm.Create(_name))
                {
                    return (uint)(algorithm.HashSize / 8);
                }
            }
        }

        public IBuffer HashData(IBuffer data)
        {
            using (HashAlgorithm algorithm = HashAlgorithm.Create(_name))
            {
                return ByteBuffer.Create(algorithm.ComputeHash(data.ToArray()));
            }
        }
    }
}
