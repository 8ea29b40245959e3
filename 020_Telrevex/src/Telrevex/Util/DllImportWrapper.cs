using System.Text;

namespace Telrevex.Util
{
    /// <summary>
    /// Entry points of the native PAC-script helper. GetURLProxyFunc evaluates a proxy auto-config file for
    /// a URL and host and writes the proxy string into the buffer; it stays null until a native helper
    /// sets it, and AutoScriptEngine then falls back to a direct connection.
    /// </summary>
    public static class DllImportWrapper
    {
        public delegate void GetURLProxyDelegate(string url, string host, string pacFile, StringBuilder buffer);

        public static GetURLProxyDelegate GetURLProxyFunc;
    }
}
