/*
 * Holds string keys for the scan-cache manifest setting and the saved Wi-Fi networks list.
 */
namespace RenveVel
{
    public static class ManifestSettingKeys
    {
        public const string ScanCacheExpired = "ScanCacheExpired";

    }

    public static class WiFiSecurityKeys
    {
        public const string SavedWiFiNetworks = "WiFiSecurity-SavedWiFiNetworks";
    }
}
