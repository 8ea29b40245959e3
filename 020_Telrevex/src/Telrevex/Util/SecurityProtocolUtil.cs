using System.Net;

namespace Telrevex.Util
{
    public static class SecurityProtocolUtil
    {
        /// <summary>
        /// Allows TLS 1.2 (and 1.1) for the HTTPS requests of this process.
        /// </summary>
        public static void SetSecurityProtocol()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
        }
    }
}
