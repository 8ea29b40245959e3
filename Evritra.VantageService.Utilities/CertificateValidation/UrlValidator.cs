using System;
using System.Net;
using System.Net.Security;

namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Checks the certificate that the server of an https address shows: trusted when the system
    /// finds no error in its chain and name.
    /// </summary>
    public static class UrlValidator
    {
        public static TrustStatusSSL GetWebUrlTrustStatus(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || uri.Scheme != Uri.UriSchemeHttps)
            {
                return TrustStatusSSL.NOT_HTTPS;
            }
            var errors = SslPolicyErrors.None;
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "HEAD";
            request.Timeout = 15000;
            request.ServerCertificateValidationCallback = (sender, certificate, chain, policyErrors) =>
            {
                errors = policyErrors;
                return policyErrors == SslPolicyErrors.None;
            };
            try
            {
                using (request.GetResponse())
                {
                }
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError)
            {
                // The server answered with an error page: its certificate was accepted.
            }
            catch (WebException ex)
            {
                if (errors != SslPolicyErrors.None)
                {
                    return TrustStatusSSL.UNTRUSTED;
                }
                Evritra.VantageService.Utilities.LogUtil.Logger.Warn($"{url} not reached: {ex.Message}");
                return TrustStatusSSL.CONNECT_FAILED;
            }
            return errors == SslPolicyErrors.None ? TrustStatusSSL.TRUSTED : TrustStatusSSL.UNTRUSTED;
        }
    }
}
