/*
 * Exposes a COM-visible URL trust check: it asks UrlValidator for the URL's trust status, treats
 * only TRUSTED as trusted, and logs a warning naming the status for anything else.
 */
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarneVel.InjectionObject.Components
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class CertPinWrapper
    {
        public bool IsTrustedUrl(string url)
        {
            var status = UrlValidator.GetWebUrlTrustStatus(url);
            bool trusted = status == TrustStatusSSL.TRUSTED;
            if (trusted == false)
            {
                LogUtil.Logger.Warn($"Untrusted Url:{url} Reason:{status}");
            }
            return trusted;
        }
    }
}
