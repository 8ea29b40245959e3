using System;
using System.Net;
using System.Security;
using System.Windows.Forms;
using Evritra.VantageService.Utilities;
using Microsoft.Win32;


namespace Telrevex.ConnectionSettings
{
    /// <summary>
    /// Result of a connection lookup: the route, the proxy host and port, and any credentials to
    /// use with it.
    /// </summary>
    public class ConnectionSettingsBean
    {
        private CONNECTION_TYPE type;

        private string hostAddress;

        private int hostPort;

        private bool needsAuthentication;

        private string user;

        private SecureString password;

        private bool storecredentials;

        public ConnectionSettingsBean()
        {
        }

        /// <summary>
        /// The finalizer disposes the password copy that this bean owns.
        /// </summary>
        ~ConnectionSettingsBean()
        {
            password?.Dispose();
        }

        public bool StoreCredentials
        {
            get { return storecredentials; }
            set { storecredentials = value; }
        }

        public CONNECTION_TYPE ConnectionType
        {
            get { return type; }
            set { type = value; }
        }

        public string HostAddress
        {
            get { return hostAddress; }
            set { hostAddress = value; }
        }

        public int HostPort
        {
            get { return hostPort; }
            set { hostPort = value; }
        }

        public bool NeedsAuthentication
        {
            get { return needsAuthentication; }
            set { needsAuthentication = value; }
        }

        public string User
        {
            get { return user; }
            set { user = value; }
        }

        public SecureString Password
        {
            get { return password; }
            set
            {
                password?.Dispose();
                // The bean keeps its own copy, so a caller disposing the source leaves this value
                // intact. A null value throws.
                password = value.Copy();
            }
        }

        /// <summary>
        /// The credential of a user who has no password kept.
        /// </summary>
        public NetworkCredential NetworkCredential(string userName)
        {
            return NetworkCredential(userName, new SecureString());
        }

        public NetworkCredential NetworkCredential(string userName, SecureString password)
        {
            int backlashIndex = userName.IndexOf("\\");
            int atIndex = userName.IndexOf("@");
            if (backlashIndex > 0)
            {
                string domain = userName.Substring(0, backlashIndex);
                userName = userName.Substring(backlashIndex + 1);
                return new NetworkCredential(userName, password, domain);
            }
            if (atIndex > 0)
            {
                string domain = userName.Substring(atIndex + 1);
                userName = userName.Substring(0, atIndex);
                return new NetworkCredential(userName, password, domain);
            }
            return new NetworkCredential(userName, password);
        }
    }
}
