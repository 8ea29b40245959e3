/*
 * Works out, once, the two directories where logs are kept. One sits under the machine-wide
 * application data folder and one under the local application data folder. Both end in the same
 * relative suffix.
 */
using System;
using System.IO;
using Evritra.VantageService.Utilities.Impersonate;

namespace NormeVik.Core.Constants
{
    public static class LogConstants
    {
        public static readonly string SystemOrAdminLogsDir;

        public static readonly string UserLogsDir;

        public static string WIRED_MAC_LABEL = "Wired Ethernet Mac Address";

        public static string WIRELESS_MAC_LABEL = "Wireless Mac Address";

        private static readonly string _logsCommonPathSufix = Path.Combine("Evritra", "Vantage", "AddinData",
            "NormeVik", "LDE"); // C:\Users\<user>\AppData\Local\Evritra\Vantage\AddinData\NormeVik\LDE

        /// <summary>
        /// Runs once, before the class is first used. The user path is resolved inside an
        /// ImpersonateHelper scope, so LocalApplicationData is looked up for whatever identity that
        /// helper puts in place. The scope is disposed right after the lookup.
        /// </summary>
        static LogConstants()
        {
            // System or Admin logs directory
            SystemOrAdminLogsDir =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _logsCommonPathSufix);
            using (new ImpersonateHelper())
            {
                // User logs directory
                UserLogsDir =
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        _logsCommonPathSufix);
            }
        }
    }
}
