/*
 * Adapts the Telrevex UNCAuthenticator to the IUncAuthenticator interface. The constructor reads
 * the maximum number of attempts from EnvironmentManager and falls back to 3. Connect creates the
 * connector on its first call, using the user name and password from EnvironmentManager, and later
 * calls reuse it with only the share name changed. Connection errors are logged and then rethrown,
 * while Disconnect passes on only connection failures.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;
using Rendavan.Environment;
using Telrevex.UNC_Authenticator;

namespace Rendavan.UNC_Authenticator
{
    public class RendavanUNCAuthenticator : Telrevex.UNC_Authenticator.IUncAuthenticator
    {
        private Telrevex.UNC_Authenticator.UNCAuthenticator connector = null;
        private int maxAttempts = 3;

        public RendavanUNCAuthenticator()
        {
            try
            {
                // Int32.Parse throws on null, non-numeric or out-of-range text, and the catch then
                // keeps 3.
                this.maxAttempts = Int32.Parse(EnvironmentManager.Instance.UNCMaxAttempts);
            }
            catch (Exception)
            {
                this.maxAttempts = 3;
                LogUtil.Logger.Warn("Error ocurred reading from Environment Manager property UNCMaxAttempts");
            }
        }

        public void Connect(string shareName)
        {
            // A null shareName throws a NullReferenceException here, before any connector exists.
            if (shareName.Equals(""))
            {
                LogUtil.Logger.Error("Share name can not be empty");
                throw new Telrevex.UNC_Authenticator.ConnectionFailureException("Share name can not be empty");
            }

            // The credentials and MaxFail are read only when the connector is first built, so
            // changes to UncUserName, UncPassword or UNCMaxAttempts after that are not picked up.
            if (connector == null)
            {
                connector = new Telrevex.UNC_Authenticator.UNCAuthenticator( shareName, EnvironmentManager.Instance.UncUserName, EnvironmentManager.Instance.UncPassword);

                connector.MaxFail = maxAttempts;
            }

            try
            {
                connector.ShareName = shareName;
                this.connector.Connect();
            }
            catch (Telrevex.UNC_Authenticator.ConnectionFailureException e)
            {
                LogUtil.Logger.Error("User Cancel the connection, or an error ocurred on the net");
                throw e;
            }
            catch (Telrevex.UNC_Authenticator.MaxAttemptException e)
            {
                LogUtil.Logger.Info("Maximum number of connection failure has been reach");
                throw e;
            }
            catch (Telrevex.UNC_Authenticator.NullReferenceShareNameException e)
            {
                LogUtil.Logger.Error("Share name can not be null");
                throw e;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(string.Format("System error while connecting to {0}", shareName));
                throw e;
            }
        }

        void Telrevex.UNC_Authenticator.IUncAuthenticator.Disconnect()
        {
            try
            {
                // If Connect has never run, the connector is null and nothing happens.
                this.connector?.Disconnect();
            }
            catch (Telrevex.UNC_Authenticator.ConnectionFailureException)
            {
                // A connection failure is passed on as a new exception without the original
                // message, while any other error is only logged.
                throw new Telrevex.UNC_Authenticator.ConnectionFailureException();
            }
            catch (Exception)
            {
                LogUtil.Logger.Warn("Error disconnecting from Local Repository");
            }
        }
    }
}
