/*
 * Resolves connection settings per URL; NET_SOCKS shares the value 2 with SOCK, so the two compare
 * equal.
 */
namespace Telrevex.ConnectionSettings
{
    public interface IConnectionSettings
    {
        ConnectionSettingsBean GetConnectionForURL(string url);
    }

    public enum CONNECTION_TYPE
    {
        DIRECT = 0,
        PROXY  = 1,
        SOCK   = 2,
        NET_SOCKS = SOCK,
        AUTOMATIC = 3,
        IE = 4
    }
}
