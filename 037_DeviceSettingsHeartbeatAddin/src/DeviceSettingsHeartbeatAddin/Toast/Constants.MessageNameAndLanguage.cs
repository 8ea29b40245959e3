/*
 * Holds the toast message name and the registry location of the preferred languages list, the
 * Languages value under the International User Profile key.
 */
using Evritra.VantageService.Utilities;
using Microsoft.Win32;


namespace DeviceSettingsHeartbeatAddin.Toast
{
    public partial class Constants
    {
        public static readonly string DiscoveryPageToastExplorerMoreMessageName = "DiscoveryPageToast";

        public static readonly string regPreferredLanguagePath = "Control Panel\\International\\User Profile";
        public static readonly string regPreferredLanguageValue = "Languages";
    }
}
