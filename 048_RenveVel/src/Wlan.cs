using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace RenveVel {
    /// <summary>
    /// For more information: https://msdn.microsoft.com/en-us/library/windows/desktop/ms706876(v=vs.85).aspx
    /// </summary>
    public static class Wlan {
        
        //You can used to test if the guid of interface is connected.
        public static bool CheckForInternetConnection( Guid id ) {
            // Creates the COM NetworkListManager from its CLSID and walks its connections one at a
            // time, looking for the adapter whose id matches.
            var networkListManager = (NETWORKLIST.NetworkListManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
            var connections = networkListManager.GetNetworkConnections();
            NETWORKLIST.INetworkConnection connection;
            uint fetched = 0;
            connections.Next(1, out connection, ref fetched);
            // Next sets fetched to 1 only when it returned a connection, so the loop ends when the
            // list is used up.
            while (fetched == 1)
            {
                // The Guids are boxed and compared by value. The first match decides the result;
                // if nothing matches, the method returns false.
                if (object.Equals(connection.GetAdapterId() , id))
                {
                    return connection.IsConnectedToInternet;
                }
                connections.Next(1, out connection, ref fetched);
            }
            return false;
        }
    }
}
