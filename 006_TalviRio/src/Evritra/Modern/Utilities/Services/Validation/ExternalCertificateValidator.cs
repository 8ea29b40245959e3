using System.IO;
using Evritra.CertificateValidation;

namespace Evritra.Modern.Utilities.Services.Validation
{
    /// <summary>
    /// Accepts a file signed by a partner: any Authenticode signature that Windows' WinVerifyTrust
    /// finds valid, whoever the publisher is. Where that check can't run, the file is not accepted.
    /// </summary>
    public class ExternalCertificateValidator
    {
        public bool AssertDigitalSignatureIsValid(string filePath)
        {
            return File.Exists(filePath) && FileValidator.IsSignatureValid(filePath);
        }
    }
}
