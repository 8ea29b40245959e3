/*
 * Queries network availability, Wi-Fi, public status, the connected network and whether an SSID is
 * secure.
 */
namespace BrivoRix.ContractHandlers.Shield
{
    public interface INetworkManager
    {
        bool IsNetworkAvailable();
        bool IsConnectedToWifi();
        bool IsPublicNetwork();
        string GetConnectedNetwork();

        bool IsNetworkSecure(string ssid);
    }
}
