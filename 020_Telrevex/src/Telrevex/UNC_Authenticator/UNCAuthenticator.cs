using System;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities;
using Telrevex.UNCObject;

namespace Telrevex.UNC_Authenticator
{
    /// <summary>
    /// Connects to a network share with the given credentials (WNetAddConnection2), retrying up to MaxFail
    /// times. ConnectFromConnector tells the downloaders to reach the share through UNCConnector.
    /// </summary>
    public class UNCAuthenticator : IUncAuthenticator
    {
        private const int RESOURCETYPE_DISK = 1;
        private const int CONNECT_TEMPORARY = 4;

        public static bool ConnectFromConnector { get; set; }
        public static Connector UNCConnector { get; set; } = new Connector();

        private readonly string user;
        private readonly string password;

        public string ShareName { get; set; }
        public int MaxFail { get; set; } = 3;

        public UNCAuthenticator(string shareName, string user, string password)
        {
            ShareName = shareName;
            this.user = user;
            this.password = password;
        }

        public void Connect()
        {
            if (ShareName == null)
                throw new NullReferenceShareNameException("Share name can not be null");
            int result = 0;
            for (int attempt = 0; attempt < MaxFail; attempt++)
            {
                NETRESOURCE resource = new NETRESOURCE { dwType = RESOURCETYPE_DISK, lpRemoteName = ShareName.TrimEnd('\\') };
                try
                {
                    result = WNetAddConnection2(ref resource, password, string.IsNullOrEmpty(user) ? null : user, CONNECT_TEMPORARY);
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                    throw new ConnectionFailureException("Network share connection is not available: " + e.Message);
                }
                if (result == 0)
                    return;
                LogUtil.Logger.Warn("Connection to " + ShareName + " failed, error " + result);
            }
            throw new MaxAttemptException("Connection to " + ShareName + " failed " + MaxFail + " times, last error " + result);
        }

        void IUncAuthenticator.Connect(string share)
        {
            ShareName = share;
            Connect();
        }

        public void Disconnect()
        {
            if (ShareName == null)
                return;
            try
            {
                int result = WNetCancelConnection2(ShareName.TrimEnd('\\'), 0, true);
                if (result != 0)
                    throw new ConnectionFailureException("Disconnect from " + ShareName + " failed, error " + result);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                throw new ConnectionFailureException("Network share connection is not available: " + e.Message);
            }
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(ref NETRESOURCE netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);
    }
}
