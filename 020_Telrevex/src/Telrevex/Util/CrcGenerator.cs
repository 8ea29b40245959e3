using System;
using System.IO;
using System.Security.Cryptography;

namespace Telrevex.Util
{
    /// <summary>
    /// Checksums of downloaded files: SHA-256 (hex) or CRC-32 (hex), compared without regard to case.
    /// </summary>
    public static class CrcGenerator
    {
        public static string GetSHA256Hash(string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "");
            }
        }

        /// <summary>
        /// The SHA-256 of a stream from its current position to its end.
        /// </summary>
        public static string GetSHA256Hash(Stream stream)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            }
        }

        public static string GetCrc32(string filePath)
        {
            uint crc = 0xFFFFFFFF;
            byte[] buffer = new byte[81920];
            using (FileStream fs = File.OpenRead(filePath))
            {
                int read;
                while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        crc ^= buffer[i];
                        for (int k = 0; k < 8; k++)
                            crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                    }
                }
            }
            return (~crc).ToString("X8");
        }

        /// <summary>
        /// True when the file's checksum equals the expected one: CRC-32 when the expected value has
        /// 8 hex digits, else SHA-256. With isValidateFileExistence a missing file does not validate
        /// (else reading it throws). An empty expected value does not validate.
        /// </summary>
        public static bool ValidateCrc(string filePath, string expected, bool isValidateFileExistence)
        {
            if (string.IsNullOrEmpty(expected) || (isValidateFileExistence && !File.Exists(filePath)))
                return false;
            expected = expected.Trim();
            string actual = expected.Length == 8 ? GetCrc32(filePath) : GetSHA256Hash(filePath);
            return string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
        }
    }
}
