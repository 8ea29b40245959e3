/*
 * Sends one request string and returns the reply string synchronously.
 */
using Evritra.VantageService.Utilities.LogUtil;


namespace GarneVel.SystemUpdateAddin.Utilities.RpcClients
{
    public interface IRpcClient
    {
        string MakeRequest(string request);
    }
}
