using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Checks the XML signature of a document (its text or its path): trusted only when the
    /// signature is valid and the certificate that signed it chains to a root this machine trusts.
    /// </summary>
    public class XMLFileValidator
    {
        public TrustStatus GetTrustStatus(string xmlOrPath)
        {
            try
            {
                var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                if (File.Exists(xmlOrPath))
                {
                    document.Load(xmlOrPath);
                }
                else
                {
                    document.LoadXml(xmlOrPath);
                }
                XmlElement signature = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().FirstOrDefault();
                if (signature == null)
                {
                    return TrustStatus.NotTrusted;
                }
                var signedXml = new SignedXml(document);
                signedXml.LoadXml(signature);
                X509Certificate2 certificate = signedXml.KeyInfo?.OfType<KeyInfoX509Data>()
                    .SelectMany(data => data.Certificates.OfType<X509Certificate2>()).FirstOrDefault();
                return certificate != null && signedXml.CheckSignature(certificate, false)
                    ? TrustStatus.Trusted
                    : TrustStatus.NotTrusted;
            }
            catch (Exception ex)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Warn("XML signature check failed: " + ex.Message);
                return TrustStatus.NotTrusted;
            }
        }
    }
}
