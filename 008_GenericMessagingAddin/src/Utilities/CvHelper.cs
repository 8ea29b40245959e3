/*
 * Decides whether a file counts as trusted. While the process-wide bypass flag is set, every file
 * passes. Otherwise a supplied hash must equal the file's SHA-256, and without a hash the
 * certificate-validation library must report the file as Trusted.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Evritra.CertificateValidation;

namespace GenericMessagingAddin.Utilities
{
    public static class CvHelper
    {
        /// <summary>
        /// Static, so it applies to all callers; it is false until SetBypassCv(true) is called.
        /// </summary>
        private static bool _bypass = false;

        public static void SetBypassCv(bool bypass)
        {
            _bypass = bypass;
        }

        /// <summary>
        /// Validate an file path is trusted
        /// </summary>
        public static bool IsAssemblyTrusted(string filePath, out string debugInfo, string fileHash = null)
        {
            debugInfo = string.Empty;
            if (_bypass)
            {
                return true;
            }

            if (string.IsNullOrEmpty(filePath))
            {
                debugInfo = "empty filepath for Validation, retruning false";
                return false;
            }

            if (string.IsNullOrEmpty(fileHash))
            {
                var status = FileValidator.GetTrustStatus(filePath);
                debugInfo = $"fileTrust status to {filePath}:{status}";
                return status == TrustStatus.Trusted;
            }
            else
            {
                // GetFileHash returns uppercase hex without dashes, so a lowercase expected hash
                // still matches; an unreadable file gives null and so false, and debugInfo stays
                // empty on this path.
                return fileHash.Equals(GetFileHash(filePath), StringComparison.InvariantCultureIgnoreCase);
            }
        }

        private static string GetFileHash(string filePath)
        {
            try
            {
                using (SHA256 sha256 = SHA256.Create())
                {
                    using (FileStream stream = File.OpenRead(filePath))
                    {
                        return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
                    }
                }
            }
            catch { }

            return null;
        }
    }
}
