using Evritra.CertificateValidation;

namespace SecurityCenter.Utilities
{
    /// <summary>
    /// Code-signature check for executables this library starts.
    /// </summary>
    public static class CVHelper
    {
        /// <summary>
        /// True only when the file's signature validates as trusted.
        /// </summary>
        public static bool CheckIfTrusted(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            return FileValidator.GetTrustStatus(filePath) == TrustStatus.Trusted;
        }
    }
}
