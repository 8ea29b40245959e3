namespace NormeVik.Engine.Utils
{
    using System.Security;
    using Evritra.CertificateValidation;
    using Evritra.VantageService.Utilities.LogUtil;

    /// <summary>
    /// Utility class to check and verify File security.
    /// </summary>
    public static class FileSecurityUtils
    {
        /// <summary>
        /// Throws a SecurityException if the file is not signed by Evritra
        /// </summary>
        /// <param name="fileName">Name of the file to be verified</param>
        public static void ThrowIfNotSignedByEvritra(string fileName)
        {
            // Any status other than TrustStatusSuccess counts as untrusted, so an unknown or
            // failed lookup blocks the file just like an unsigned one.
            TrustStatus isTrusted = FileValidator.GetTrustStatus(fileName);
            Logger.Log(Logger.Level.Debug, $"[ThrowIfNotSignedByEvritra] {fileName} has TrustedStatus = {isTrusted}");
            // This method only throws; callers must call it before starting the file, since a
            // normal return is the only signal of success.
            if (isTrusted != TrustStatus.TrustStatusSuccess)
            {
                Logger.Log(Logger.Level.Error, $"[ThrowIfNotSignedByEvritra] {fileName} is not signed by Evritra and won't be started!");
                throw new SecurityException($"{fileName} is not signed by Evritra and won't be started!");
            }
        }
    }
}
