using System;

namespace Telrevex.ConnectionSettings
{
    /// <summary>
    /// Thrown when the proxy answers 407 and needs credentials.
    /// </summary>
    public class ProxyAuthenticationException : ApplicationException
    {
        public ProxyAuthenticationException()
            : base()
        {
        }
        public ProxyAuthenticationException(string str)
            : base(str)
        {
        }
        public ProxyAuthenticationException(string str, Exception exc)
            : base(str, exc)
        {
        }
    }
}
