using System.Security.Cryptography;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// Keeps a secret (the catalog hash) encrypted in memory between uses, in place, in blocks of
    /// 16 bytes: the buffer is padded with zeros to a whole number of blocks when protected, and
    /// callers read the text up to the first zero. The key is made at random once per process, so
    /// only this process can read the secret back (the SameProcess scope that every caller asks
    /// for; the Windows-only ProtectedMemory is not supported under Mono).
    /// </summary>
    public static class SUMemoryProtecter
    {
        private static readonly Aes cipher = CreateCipher();

        private static Aes CreateCipher()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.GenerateKey();
            return aes;
        }

        public static void Protect(ref byte[] data, MemoryProtectionScope scope)
        {
            if (data == null)
            {
                return;
            }
            int size = (data.Length + 15) / 16 * 16;
            if (size == 0)
            {
                return;
            }
            if (size != data.Length)
            {
                System.Array.Resize(ref data, size);
            }
            lock (cipher)
            {
                using (ICryptoTransform t = cipher.CreateEncryptor())
                {
                    t.TransformBlock(data, 0, data.Length, data, 0);
                }
            }
        }

        public static void UnProtect(ref byte[] data, MemoryProtectionScope scope)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            lock (cipher)
            {
                using (ICryptoTransform t = cipher.CreateDecryptor())
                {
                    t.TransformBlock(data, 0, data.Length, data, 0);
                }
            }
        }
    }
}
