using System.Security.Cryptography;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// Keeps a secret (the catalog hash) encrypted in memory between uses, with ProtectedMemory.
    /// ProtectedMemory works on blocks of 16 bytes, so the buffer is padded with zeros to a whole
    /// number of blocks when protected; callers read the text up to the first zero.
    /// </summary>
    public static class SUMemoryProtecter
    {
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
            ProtectedMemory.Protect(data, scope);
        }

        public static void UnProtect(ref byte[] data, MemoryProtectionScope scope)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            ProtectedMemory.Unprotect(data, scope);
        }
    }
}
