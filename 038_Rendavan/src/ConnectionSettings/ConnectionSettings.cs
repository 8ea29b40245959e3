/*
 * Hands out one connection-settings bean per host. The bean is created on the first request
 * through the Telrevex connection settings library and cached in a Hashtable keyed by host name
 * for later calls. New beans carry the custom HTTP header from EnvironmentManager as their user
 * agent.
 */
using System;
using System.Collections;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Evritra.VantageService.Utilities;
using Rendavan.Environment;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;

namespace Rendavan.ConnectionSettings
{
    /// <summary>
    /// Summary description for ConnectionSettings.
    /// </summary>
    public class ConnectionSettings : IConnectionSettings
    {
        Hashtable connectionList = new Hashtable();

        public ConnectionSettings()
        {
        }

        /// <summary>
        /// This method returns an instance of type ConnectionSettingsBean for the given url,
        /// reusing the one already created for the same host.
        /// </summary>
        public ConnectionSettingsBean GetConnectionForURL(string url)
        {
            ConnectionSettingsBean connBean = null;

            try
            {

                // A null or malformed url makes the Uri constructor throw. That exception is not a
                // NullReferenceException, so it is rethrown as it is.
                Uri urlParsed = new Uri(url);

                connBean = (ConnectionSettingsBean)connectionList[urlParsed.Host];

                if (connBean == null)
                {
                    LogUtil.Logger.Info(String.Format("Creating a new Connection Settings Bean instance to Host: {0}", urlParsed.Host));

                    connBean = (new Telrevex.ConnectionSettings.ConnectionSettings
                    {
                        UserAgent = EnvironmentManager.Instance.HTTPCustomHeader
                    }).GetConnectionForURL(url);

                    connectionList.Add(urlParsed.Host, connBean);
                }
                else
                {
                    LogUtil.Logger.Info(String.Format("Connection settings bean found for {0}", urlParsed.Host));
                }

            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message.ToString());
                // Only a NullReferenceException is turned into a ConnectException; every other
                // error is logged and then goes back to the caller.
                if (e is NullReferenceException)
                {
                    throw new ConnectException("An error ocurred trying to get a Connection Settings bean.");
                }
                else
                {
                    throw e;
                }
            }

            return connBean;
        }

    }
}
