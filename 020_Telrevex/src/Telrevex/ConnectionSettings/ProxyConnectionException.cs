using System;

namespace Telrevex.ConnectionSettings
{
    /// <summary>
    /// Thrown when a route gives no response at all, or when every route fails.
    /// </summary>
    public class ProxyConnectionException : ApplicationException
    {
        public ProxyConnectionException()
            : base()
        {
        }
        public ProxyConnectionException(string str)
            : base(str)
        {
        }
        public ProxyConnectionException(string str, Exception exc)
            : base(str, exc)
        {
        }
    }
}
