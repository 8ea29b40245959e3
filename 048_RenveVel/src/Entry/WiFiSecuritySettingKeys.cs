/*
 * Holds the setting key name used for the Wi-Fi security status.
 */
namespace RenveVel.Entry
{
    public static class WiFiSecuritySettingKeys
    {
        public const string Status = "WiFiSecurityStatus";
    }
}
