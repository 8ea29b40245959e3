/*
 * Computes a file's SHA-256 as lowercase hex, using one SHA256 instance shared by all calls.
 */
using Evritra.VantageService.Utilities;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using static Evritra.VantageService.Utilities.LogUtil.Logger;

namespace McAfeeSdkApi.Utilities
{
    class HashCalculator
    {
        private static SHA256 sha256 = SHA256.Create();

        public static string GetSha256OfFile(string filePath)
        {
            string fileSha256 = string.Empty;            
            try
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    var checksum = sha256.ComputeHash(stream);
                    StringBuilder fileSha256Sb = new StringBuilder();
                    for (int i = 0; i < checksum.Length; i++)
                    {
                        // "x2" writes each byte as two lowercase hex digits, so the 32-byte digest
                        // becomes 64 characters; for example, byte 0x0A becomes 0a.
                        fileSha256Sb.Append(checksum[i].ToString("x2"));
                    }
                    fileSha256 = fileSha256Sb.ToString();
                }  
            }
            catch(Exception ex)
            {
                // Any failure, such as a missing file, is logged and returns the empty string, so
                // callers see errors only as a hash mismatch.
                Log(Level.Error, $"HashCalculator.GetSha256OfFile failed for exception: {ex.Message}");
            }
            return fileSha256;
        }
    }
}
