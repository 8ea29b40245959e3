/*
 * Decides whether a file is trusted in one of two modes. Without an expected hash it asks
 * FileValidator for the file's signature trust status; with a hash it compares the file's SHA-256
 * digest against it.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities;
using System;
using System.IO;
using System.Security.Cryptography;


namespace Common.Utils
{
    public static class CVHelper
    {
        public static bool IsAssemblyTrusted(string filePath, out string debugInfo,string fileHash=null)
        {
            debugInfo = string.Empty;
            if (string.IsNullOrEmpty(filePath))
            {
                debugInfo = "empty filepath for Validation, retruning false";
                return false;
            }

            if (string.IsNullOrEmpty(fileHash))
            {
                var trust = FileValidator.GetTrustStatus(filePath);
                debugInfo = $"fileTrust status to {filePath}:{trust}";
                return trust == TrustStatus.Trusted;
            }

            // GetFileHash returns uppercase hex, compared here ignoring case. debugInfo stays
            // empty in this mode, and an unreadable file yields null and so false.
            return fileHash.Equals(GetFileHash(filePath), StringComparison.InvariantCultureIgnoreCase);
        }

        private static string GetFileHash(string filePath)
        {
            try
            {
                using (SHA256 sha256Hash = SHA256.Create())
                {
                    using (FileStream stream = File.OpenRead(filePath))
                    {
                        // BitConverter gives pairs like AB-CD; removing the dashes leaves the
                        // 64-character hex string.
                        return BitConverter.ToString(sha256Hash.ComputeHash(stream)).Replace("-", String.Empty);
                    }
                }
            }
            catch { }

            return null;
        }
    }
}
