/*
 * Decides whether a downloaded file is trusted. It first fetches extra trusted thumbprints into
 * the file's own folder and then asks FileValidator for the file's trust status. IsValid returns
 * false for a missing file. Otherwise it runs the fetch and then the check, and a failed fetch
 * returns false without any trust check.
 */
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace GarneVel.VirtualExpertAddin.RemoteDesktop.Utils
{
    public class RescueCertificateValidator
    {
        private const string RescueCertFile = @"redist\rescue_cert.cer";

        /// <summary>
        /// The downloaded file's path, fixed at construction; its parent folder serves as the cache
        /// folder for fetched thumbprints.
        /// </summary>
        private readonly string filePath;
        public RescueCertificateValidator(string filePath)
        {
            this.filePath = filePath;
        }

        internal bool IsValid()
        {
            if (!File.Exists(filePath))
                return false;

            return Verify3dPartyTrustStatus();
        }

        private string GetTrustedCertPath()
        {
            var cerFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly()?.Location);
            return Path.Combine(cerFolderPath, RescueCertFile);
        }

        private bool VerifyCertAndPublicKey()
        {
            var fileCert = GetAndVerifyDownloadedFileCert();
            if (fileCert == null)
            {
                return false;
            }

            var certFilePath = GetTrustedCertPath();
            var trustedCert = new X509Certificate2(certFilePath);

            var sameCert = trustedCert.PublicKey.EncodedKeyValue.RawData.SequenceEqual(fileCert.PublicKey.EncodedKeyValue.RawData);
            if (!sameCert)
            {
                LogUtil.Logger.Error("Downloaded Rescue application certificate public key does not match");
                return false;
            }

            return true;
        }

        private X509Certificate2 GetAndVerifyDownloadedFileCert()
        {
            try
            {
                var fileCert = new X509Certificate2(filePath);
                if (!fileCert.Verify())
                {
                    LogUtil.Logger.Error("Verify Certificate of Rescue failed");
                    return null;
                }

                return fileCert;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                return null;
            }
        }

        /// <summary>
        /// The trust status is read only after a successful thumbprint fetch, and only
        /// TrustStatus.Success counts as valid.
        /// </summary>
        private bool Verify3dPartyTrustStatus()
        {
            if (Get3rdPartyThumbprint(filePath))
            {
                LogUtil.Logger.Info("Download 3rd party thumbprint success.");
                return FileValidator.GetTrustStatus(filePath) == Evritra.CertificateValidation.TrustStatus.Success;
            }

            LogUtil.Logger.Info("Download 3rd party thumbprint failed.");
            return false;
        }

        private static bool Get3rdPartyThumbprint(string filePath)
        {
            // GetParent returns null for a root path such as "C:\", which leads to the false
            // return below.
            var cacheFolder = Directory.GetParent(filePath)?.FullName;
            if (string.IsNullOrEmpty(cacheFolder))
            {
                LogUtil.Logger.Error("Get3rdPartyThumbprint failed: cacheFolder is null or empty.");
                return false;
            }
            return FileValidator.FetchAdditionalThumbPrint(cacheFolder);
        }
    }
}
