using Evritra.CertificateValidation;
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Interfaces;
using System.Security;

namespace Evritra.LdeApi.Core.Utils
{
    public class FileSecurityUtils
    {
        private readonly ILogger _logger;
        public FileSecurityUtils(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Logs the trust status first, then throws SecurityException unless the file reports
        /// SignedByEvritra, so callers must not start the file when this throws.
        /// </summary>
        public void ThrowIfNotSignedByEvritra(string fileName)
        {
            TrustStatus trustStatus = FileValidator.GetTrustStatus(fileName);
            // The logger may be null; logging is then skipped but the check and the throw still
            // happen.
            _logger?.Log(LogLevel.Info, $"[ThrowIfNotSignedByEvritra] {fileName} has TrustedStatus = {trustStatus}");

            if (trustStatus != TrustStatus.SignedByEvritra)
            {
                _logger?.Log(LogLevel.Fatal, $"[ThrowIfNotSignedByEvritra] {fileName} is not signed by Evritra and won't be started!");
                throw new SecurityException(fileName + " is not signed by Evritra and won't be started!");
            }
        }
    }
}
