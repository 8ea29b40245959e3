using System;
using System.IO;
using System.Security.Cryptography;
using Evritra.VantageService.Utilities;

namespace Rendavan.Util
{
    /// <summary>
    /// String and checksum helpers of the update engine.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// True when the file's SHA-256 hash equals crc (hex, any case). A missing file or an
        /// expected value that is no SHA-256 hash fails.
        /// </summary>
        public static bool CheckFileCRC(string filePath, string crc)
        {
            if (string.IsNullOrEmpty(crc) || !File.Exists(filePath))
            {
                return false;
            }
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (SHA256 sha = SHA256.Create())
                {
                    string hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
                    bool match = string.Equals(hash, crc.Trim(), StringComparison.OrdinalIgnoreCase);
                    if (!match)
                    {
                        LogUtil.Logger.Info("CRC mismatch for " + filePath + ": expected " + crc + ", computed " + hash);
                    }
                    return match;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Failed to check the CRC of " + filePath + ": " + ex.Message);
                return false;
            }
        }
    }
}
