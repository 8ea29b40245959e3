using System;

namespace Telrevex.ConnectionSettings
{
    /// <summary>
    /// Exception type for SOCKS routes; no code shown here throws it.
    /// </summary>
    public class SocksConnectionException : ApplicationException
    {
        public SocksConnectionException()
        {
        }

        public SocksConnectionException(string str)
            : base(str)
        {
        }

        public SocksConnectionException(string str, Exception exc)
            : base(str, exc)
        {
        }
    }
}
