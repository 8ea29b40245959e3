/*
 * Two-state result of a connectivity check: none or internet.
 */
namespace GarneVel.SystemUpdateAddin.GeneralService
{
    public enum NetworkConnectivity
    {
        NotConnected = 0,
        InternetConnected
    }
}
