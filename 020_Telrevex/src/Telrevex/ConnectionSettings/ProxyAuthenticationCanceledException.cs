using System;

namespace Telrevex.ConnectionSettings
{
    /// <summary>
    /// Exception type for a cancelled proxy login; no code shown here throws it.
    /// </summary>
    public class ProxyAuthenticationCanceledException : ApplicationException
    {
        public ProxyAuthenticationCanceledException()
            : base()
        {
        }
        public ProxyAuthenticationCanceledException(string str)
            : base(str)
        {
        }
        public ProxyAuthenticationCanceledException(string str, Exception exc)
            : base(str, exc)
        {
        }
    }
}
