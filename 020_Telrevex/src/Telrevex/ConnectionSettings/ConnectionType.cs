using System;

namespace Telrevex.ConnectionSettings
{
    /// <summary>
    /// Factory methods that build Connection instances for each route type.
    /// </summary>
    public class ConnectionType
    {
        public static Connection DirectConnection()
        {
            Connection connection = new Connection();
            connection.ConnectionType = CONNECTION_TYPE.DIRECT;
            return connection;
        }

        /// <summary>
        /// Parses proxy text such as "http=host:port" or "host:port". Without a port it defaults to
        /// 8080, so "http=proxy" gives proxy:8080.
        /// </summary>
        public static Connection ProxyConnection(string hostIP)
        {
            hostIP = hostIP.Trim();
            Connection connection = new Connection();
            connection.ConnectionType = CONNECTION_TYPE.PROXY;
            int colon = 0;
            // The prefix is cut by length from the start, so these checks require the scheme text
            // to begin the string.
            if (hostIP.StartsWith("https="))
            {
                hostIP = hostIP.Substring(6);
            } else if (hostIP.StartsWith("https") || hostIP.StartsWith("http="))
            {
                hostIP = hostIP.Substring(5);
            }
            else if (hostIP.StartsWith("http"))
            {
                hostIP = hostIP.Substring(4);
            }
            // A parse failure is swallowed, so the connection may come back with HostIP set and
            // the port left at its default.
            try
            {
                colon = hostIP.IndexOf(":");
                if (colon > 0)
                {
                    connection.HostIP = hostIP.Substring(0, colon).Trim();
                    connection.HostPort = Int32.Parse(hostIP.Substring(colon + 1).Trim());
                } else
                {
                    connection.HostIP = hostIP.Trim();
                    connection.HostPort = 8080;
                }
            }
            catch (Exception)
            {
            }
            return connection;
        }

        public static Connection ProxyConnection(string host, int port)
        {
            Connection connection = new Connection();
            connection.ConnectionType = CONNECTION_TYPE.PROXY;
            connection.HostIP = host;
            connection.HostPort = port;
            return connection;
        }

        /// <summary>
        /// Same rules as ProxyConnection, with a "socks=" or "socks" prefix and a SOCK type:
        /// "socks=h:1080" gives h:1080.
        /// </summary>
        public static Connection SocksConnection(string hostIP)
        {
            hostIP = hostIP.Trim();
            Connection connection = new Connection();
            connection.ConnectionType = CONNECTION_TYPE.SOCK;
            int colon = 0;
            if (hostIP.StartsWith("socks="))
            {
                hostIP = hostIP.Substring(6);
            } else if (hostIP.StartsWith("socks"))
            {
                hostIP = hostIP.Substring(5);
            }
            try
            {
                colon = hostIP.IndexOf(":");
                if (colon > 0)
                {
                    connection.HostIP = hostIP.Substring(0, colon).Trim();
                    connection.HostPort = Int32.Parse(hostIP.Substring(colon + 1).Trim());
                } else
                {
                    connection.HostIP = hostIP.Trim();
                    connection.HostPort = 8080;
                }
            }
            catch (Exception)
            {
            }
            return connection;
        }
    }
}
