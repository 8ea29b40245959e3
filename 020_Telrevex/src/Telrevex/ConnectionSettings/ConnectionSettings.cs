using System;
using System.Net;
using System.Security;
using System.Threading;
using Evritra.VantageService.Utilities;
using Telrevex.UNC_Authenticator;
using Evritra.VantageService.Utilities.Impersonate;

namespace Telrevex.ConnectionSettings
{
    /// <summary>
    /// Picks the route to a URL: direct when the system proxy bypasses it, otherwise the system
    /// proxy, tested with a HEAD request. Results go into a fresh ConnectionSettingsBean on each
    /// GetConnectionForURL call.
    /// </summary>
    public class ConnectionSettings : IConnectionSettings
    {
        /// <summary>
        /// Static, so the value is shared by every instance in the process.
        /// </summary>
        private static bool showDialog = false;

        private ConnectionSettingsBean connectionSettingsBean;
        private System.Collections.ArrayList connectionList;

        private string dialogTitle;

        private string dialogHeading;

        private string dialogUser;

        private string dialogPassword;

        private string dialogSavePassword;

        private string dialogOK;

        private string dialogCancel;

        private string user;

        private SecureString pssword;

        private string userAgent;

        private Uri connectionUri;

        private string connectionAutoConfigURL;

        private AutoScriptEvaluationException connectionException;

        /// <summary>
        /// Stored through MaxFail but not read anywhere in this class.
        /// </summary>
        private int maxAttempts = 3;

        public ConnectionSettings()
        {
        }

        /// <summary>
        /// Tries each candidate in connectionList in order and returns on the first that answers. A
        /// URI whose text does not start with "http" returns at once with no exception.
        /// </summary>
        private void Connect(Uri uri)
        {
            try
            {
                // prl-csharp-tool only support http
                if (!uri.OriginalString.ToLower().StartsWith("http"))
                {
                    return;
                }
                // The list is rebuilt by GetConnectionForURL, which must run first; otherwise
                // connectionList is null.
                for (int connectionCounter = 0; connectionCounter < connectionList.Count; connectionCounter++)
                {
                    Connection connection = (Connection)connectionList[connectionCounter];
                    try
                    {
                        switch (connection.ConnectionType)
                        {
                            case CONNECTION_TYPE.DIRECT:
                            case CONNECTION_TYPE.PROXY:
                                // A false result means the probe ended without a response and
                                // without throwing, so the loop moves on to the next candidate.
                                if (HttpAndDirectConnection(uri, connection))
                                {
                                    return;
                                }
                                break;

                            default:
                                LogUtil.Logger.Warn(string.Format("Uknown connection type: {0}",
                                    connection.ConnectionType));
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        LogUtil.Logger.Error(e.Message);
                        // With a single candidate the original error is passed to the caller. With
                        // several, a failed candidate is only logged and the next one is tried.
                        if (connectionList.Count == 1)
                        {
                            throw e;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached only when no candidate returned true.
            throw new ProxyConnectionException("Unable to connect to the server");
        }

        /// <summary>
        /// Sends one HEAD request through the given route and records the route in
        /// connectionSettingsBean. Returns true when any HTTP response comes back, including an
        /// error status other than 407. Throws ProxyAuthenticationException on 407 and
        /// ProxyConnectionException when no response arrives at all.
        /// </summary>
        private bool HttpAndDirectConnection(Uri uri, Connection connection)
        {
            bool connected = false;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            LogUtil.Logger.Info(
                string.Format("proxy: {0} port: {1}", connection.HostIP, connection.HostPort));
            try
            {
                // The bean is overwritten before the request, so after a failure it still
                // describes the last route tried.
                connectionSettingsBean.ConnectionType = connection.ConnectionType;
                connectionSettingsBean.HostAddress = connection.HostIP;
                connectionSettingsBean.HostPort = connection.HostPort;
                connectionSettingsBean.StoreCredentials = false;
                connectionSettingsBean.NeedsAuthentication = false;
                request = (HttpWebRequest)WebRequest.Create(uri);
                if (userAgent != null && userAgent != string.Empty)
                {
                    request.UserAgent = userAgent;
                }
                if (connection.ConnectionType == CONNECTION_TYPE.PROXY)
                {
                    request.Proxy = new WebProxy(connection.HostIP, connection.HostPort);
                    // The credential store is read inside the impersonation scope, so it is that
                    // user's saved credentials that are looked up. The helper is disposed at the
                    // end of the block.
                    using (ImpersonateHelper ico = new ImpersonateHelper())
                    {
                        Common.telrevex_util.Credential cred =
                            Common.telrevex_util.CredentialHelper.ReadCredential(
                                request.Proxy.GetProxy(uri).Host);
                        if (cred != null)
                        {
                            LogUtil.Logger.Info(request.Proxy.GetProxy(uri).Host +
                                                " proxy credential found");
                            connectionSettingsBean.NeedsAuthentication = true;
                            connectionSettingsBean.User = cred.UserName;
                            connectionSettingsBean.Password = cred.Password;
                            request.Proxy.Credentials =
                                connectionSettingsBean.NetworkCredential(cred.UserName,
                                    cred.Password);
                        } else
                        {
                            LogUtil.Logger.Info(request.Proxy.GetProxy(uri).Host +
                                                " proxy credential not found");
                        }
                    }
                } else if (connection.ConnectionType == CONNECTION_TYPE.DIRECT)
                {
                    // An empty proxy keeps a DIRECT probe from picking up the default system
                    // proxy.
                    request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                }
                Console.WriteLine(request.Proxy);
                // A user set through the User property takes priority over a saved credential,
                // because it is applied after the store lookup.
                if (user != null && user.Length > 0)
                {
                    request.Proxy.Credentials =
                        connectionSettingsBean.NetworkCredential(user, pssword);
                    connectionSettingsBean.User = user;
                    connectionSettingsBean.Password = pssword;
                    connectionSettingsBean.NeedsAuthentication = true;
                }
                request.Method = "HEAD";
                request.KeepAlive = false;
                // Timeout is in milliseconds: 30000 is 30 seconds.
                request.Timeout = 30000;
                // A non-2xx status makes GetResponse throw a WebException, which is handled below.
                response = (HttpWebResponse)request.GetResponse();
                connected = true;
            }
            catch (WebException we)
            {
                response = we.Response as HttpWebResponse;
                // Stays 0 unless an inner WebException carries an HTTP response.
                int requestStatus = 0;
                if (we.StackTrace != null)
                {
                    LogUtil.Logger.Error(" ExceptionStack trace:" + we.StackTrace
                                                                  + " status:" + we.Status);
                }
                if (we.InnerException != null)
                {
                    LogUtil.Logger.Error("InterExcpetion content string:" +
                                         we.InnerException.ToString() + " uri:" + uri.AbsoluteUri);
                    if (we.InnerException is WebException)
                    {
                        WebException webex = we.InnerException as WebException;
                        if (webex.Response != null)
                        {
                            requestStatus = (int)((HttpWebResponse)webex.Response).StatusCode;
                            LogUtil.Logger.Error(
                                "InterExcpetion is WebExcpetion, StatusCode is:" +
                                requestStatus.ToString());
                        } else
                        {
                            LogUtil.Logger.Error(
                                "InterExcpetion is WebExcpetion, response is null");
                        }
                    } else
                    {
                        if (we.InnerException.StackTrace != null)
                        {
                            LogUtil.Logger.Error(
                                "InterExcpetion is not WebExcpetion StackTrace: " +
                                we.InnerException.StackTrace);
                        } else
                        {
                            LogUtil.Logger.Error(
                                "InterExcpetion is not WebExcpetion, stack trace is null");
                        }
                        if (we.InnerException.Message != null)
                        {
                            LogUtil.Logger.Error("InterExcpetion is not WebExcpetion message: " +
                                                 we.InnerException.Message);
                        } else
                        {
                            LogUtil.Logger.Info(
                                "InterExcpetion is not WebExcpetion, Message is null");
                        }
                        if (we.InnerException.Source != null)
                        {
                            LogUtil.Logger.Error("InterExcpetion is not WebExcpetion Source: " +
                                                 we.InnerException.Source);
                        } else
                        {
                            LogUtil.Logger.Error(
                                "InterExcpetion is not WebExcpetion, source is null");
                        }
                    }
                } else
                {
                    LogUtil.Logger.Error("InterException is null, uri:" + uri.AbsoluteUri);
                }
                // No response and no inner 407 means the proxy or server could not be reached at
                // all.
                if (requestStatus != 407 && we.Response == null)
                {
                    LogUtil.Logger.Error("starts to throw exception code:" +
                                         requestStatus.ToString());
                    throw new ProxyConnectionException("Cannot connect to the proxy server");
                }
                HttpStatusCode statusCode;
                if (requestStatus == 407)
                {
                    statusCode = HttpStatusCode.ProxyAuthenticationRequired;
                } else
                {
                    // Safe to cast here: we.Response is non-null whenever requestStatus is not
                    // 407.
                    statusCode = ((HttpWebResponse)we.Response).StatusCode;
                }

                if (statusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    LogUtil.Logger.Warn("Proxy Authentication required");
                    throw new ProxyAuthenticationException("Error authenitcating with server");
                }
                // Any other HTTP status proves the route reaches a server, so it counts as
                // connected.
                connected = true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("System exception at HttpAndDirectConnection");
                throw e;
            }
            finally
            {
                // Closing the response frees the connection even when the probe threw.
                if (response != null)
                {
                    response.Close();
                }
            }
            return connected;
        }

        public string User
        {
            set { user = value; }
        }

        /// <summary>
        /// Stores a copy, so the caller may dispose its own instance afterwards. A null value
        /// throws.
        /// </summary>
        public System.Security.SecureString Password
        {
            set
            {
                pssword?.Dispose();
                pssword = value.Copy();
            }
        }

        public static bool ShowDialog
        {
            get { return showDialog; }
            set { showDialog = value; }
        }

        /// <summary>
        /// Limits nothing in this class; the value is kept in maxAttempts.
        /// </summary>
        public int MaxFail
        {
            set { maxAttempts = value; }
        }

        public string DialogTitle
        {
            set { dialogTitle = value; }
        }

        public string DialogHeading
        {
            set { dialogHeading = value; }
        }

        public string DialogUser
        {
            set { dialogUser = value; }
        }

        public string DialogPassword
        {
            set { dialogPassword = value; }
        }

        public string DialogSavePassword
        {
            set { dialogSavePassword = value; }
        }

        public string DialogOk
        {
            set { dialogOK = value; }
        }

        public string DialogCancel
        {
            set { dialogCancel = value; }
        }

        public string UserAgent
        {
            set
            {
                userAgent = value;
            }
        }

        /// <summary>
        /// Entry point. Throws FormatException or ArgumentNullException for a bad URL, and the
        /// Connect exceptions for a proxy that fails. For a direct route, no request is sent and
        /// the bean keeps its defaults.
        /// </summary>
        public ConnectionSettingsBean GetConnectionForURL(string url)
        {
            connectionSettingsBean = new ConnectionSettingsBean();
            connectionList = new System.Collections.ArrayList();
            Uri uri = null;
            try
            {
                uri = new Uri(url);
            }
            catch (FormatException)
            {
                LogUtil.Logger.Error("Invalid Uri Format");
                throw new FormatException("Invalid Uri Format");
            }
            catch (ArgumentNullException)
            {
                LogUtil.Logger.Error("Uri set to null reference");
                throw new ArgumentNullException("Url set to null reference");
            }            
            IWebProxy systemProxy = null;
            // The system proxy is read while impersonating, so the user's proxy settings apply
            // rather than the process account's.
            using (ImpersonateHelper ico = new ImpersonateHelper())
            {
                systemProxy = WebRequest.GetSystemWebProxy();
            }
            // A null proxy or a bypassed host both mean a direct route.
            if (systemProxy == null || systemProxy.IsBypassed(uri))
            {
                connectionList.Add(ConnectionType.DirectConnection());
                LogUtil.Logger.Info("Direct connection found");
            } else
            {
                Uri proxyUri = systemProxy.GetProxy(uri);
                Connection connection =
                    ConnectionType.ProxyConnection(proxyUri.Host, proxyUri.Port);
                connectionList.Add(connection);
                LogUtil.Logger.Info("Proxy connection found:" + proxyUri.ToString());
                // Only the proxy route is probed; on failure this throws instead of returning.
                Connect(uri);
            }
            return connectionSettingsBean;
        }
    }
}
