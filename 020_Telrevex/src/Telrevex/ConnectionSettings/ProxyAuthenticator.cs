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
    /// Prompts the user for proxy credentials and retries a HEAD request through the proxy in the
    /// bean, up to maxAttempts times.
    /// </summary>
    public class ProxyAuthenticator
    {
        private bool canceled = false;

        /// <summary>
        /// The static user and password are shared by all instances.
        /// </summary>
        private static string proxy_user = string.Empty;

        private static SecureString proxy_password = null;

        private string dialogTitle;

        private string dialogHeading;

        private string dialogUser;

        private string dialogPassword;

        private string dialogSavePassword;

        private string dialogOk;

        private string dialogCancel;

        private LoginInfo loginDialog;

        private int maxAttempts = 3;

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
            set { dialogOk = value; }
        }

        public string DialogCancel
        {
            set { dialogCancel = value; }
        }

        public bool Canceled
        {
            get { return canceled; }
        }

        public int MaxFail
        {
            set { maxAttempts = value; }
        }

        public ProxyAuthenticator()
        {
        }

        /// <summary>
        /// The shared static password is not disposed here, since other instances still use it.
        /// </summary>
        ~ProxyAuthenticator()
        {
        }

        public static string Proxy_user
        {
            get { return proxy_user; }
            set { proxy_user = value; }
        }

        public static SecureString Proxy_password
        {
            get { return proxy_password; }
            set
            {
                proxy_password?.Dispose();
                // Stores a copy; a null value throws.
                proxy_password = value.Copy();
            }
        }

        /// <summary>
        /// Stops after maxAttempts tries or when the user cancels. Returns true on the first try
        /// that succeeds. With maxAttempts 0 or less, no dialog is shown and it returns false.
        /// </summary>
        public bool Authenticate(Uri uri, ConnectionSettingsBean connectionSettingsBean)
        {
            int attempt = 0;
            canceled = false;
            for (; attempt < maxAttempts && !canceled; attempt++)
            {
                if (Connect(uri, connectionSettingsBean))
                {
                    return true;
                }
            }
            LogUtil.Logger.Info("Could not authenticate to the Http proxy server");
            return false;
        }

        private bool ExceptionForAuthRequired(Exception exc)
        {
            bool authRequired = false;
            if (exc is WebException)
            {
                WebException we = exc as WebException;
                if ((we.Response != null) &&
                    ((HttpWebResponse)we.Response).StatusCode !=
                    HttpStatusCode.ProxyAuthenticationRequired)
                {
                    authRequired = true;
                }
            }
            return authRequired;
        }

        /// <summary>
        /// Shows the login dialog, writes the entered credentials into the bean, then probes
        /// through the proxy at the bean's host and port.
        /// </summary>
        private bool Connect(Uri uri, ConnectionSettingsBean connection)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            string hostAddress = connection.HostAddress;
            int hostPort = connection.HostPort;
            bool connected = false;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "HEAD";
                // The dialog runs on its own STA thread, which WinForms requires. Join blocks
                // until the dialog closes.
                Thread dialogLoader = new Thread(LoadDialog);
                dialogLoader.SetApartmentState(ApartmentState.STA);
                dialogLoader.Start();
                dialogLoader.Join();
                if (loginDialog.UserCanceled)
                {
                    canceled = true;
                    LogUtil.Logger.Info("The user pressed cancel");
                    // Throwing here leaves canceled set, which ends the loop in Authenticate.
                    throw new ProxyAuthenticationException("User Cancel authentication");
                }
                WebProxy wp = new WebProxy(hostAddress, hostPort);
                connection.User = loginDialog.UserName;
                using (SecureString secured = new SecureString())
                {
                    // The setter stores a copy, so appending to connection.Password fills the
                    // bean's copy, not the disposed local.
                    connection.Password = secured;
                    Array.ForEach(loginDialog.Password.ToCharArray(),
                        connection.Password.AppendChar);
                }
                connection.StoreCredentials = loginDialog.SavePassword;
                wp.Credentials =
                    connection.NetworkCredential(loginDialog.UserName, connection.Password);
                request.Proxy = wp;
                response = (HttpWebResponse)request.GetResponse();
                connected = true;
            }
            catch (Exception ex)
            {
                // The inner exception is checked first; a null argument simply returns false.
                if (ExceptionForAuthRequired(ex.InnerException) ||
                    ExceptionForAuthRequired(ex))
                {
                    connected = true;
                    using (SecureString secured = new SecureString())
                    {
                        connection.User = loginDialog.UserName;
                        connection.Password = secured;
                        Array.ForEach(loginDialog.Password.ToCharArray(),
                            connection.Password.AppendChar);
                    }
                } else
                {
                    LogUtil.Logger.Info("Could not authenticate to the server, e:" + ex.Message);
                }
                (ex.InnerException as WebException)?.Response?.Close();
                (ex as WebException)?.Response?.Close();
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
            return connected;
        }

        /// <summary>
        /// Runs on the STA thread; the result is read after Join.
        /// </summary>
        private void LoadDialog()
        {
            loginDialog = LoginDialog.GetLoginInfo(dialogTitle, dialogHeading, dialogUser,
                dialogPassword, dialogSavePassword, dialogOk, dialogCancel);
        }
    }
}
