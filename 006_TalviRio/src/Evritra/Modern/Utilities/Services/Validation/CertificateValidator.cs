using Evritra.CertificateValidation;

namespace Evritra.Modern.Utilities.Services.Validation
{
    /// <summary>
    /// Accepts a file only when it carries a valid Authenticode signature of Evritra.
    /// </summary>
    public class CertificateValidator
    {
        public bool AssertDigitalSignatureIsValid(string filePath)
        {
            return FileValidator.GetTrustStatus(filePath) == TrustStatus.Trusted;
        }
    }
}
