/*
 * Sends each string request through one RpcClient, built with a fixed identifier, and passes null
 * for the other two MakeRequest arguments.
 */
namespace GarneVel.SystemUpdateAddin.Utilities.RpcClients
{
    public class SURpcClient : IRpcClient
    {
        private RpcClient _rpcClient;

        public SURpcClient()
        {
            _rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
        }

        public string MakeRequest(string request)
        {
            return _rpcClient.MakeRequest(request, null, null);
        }
    }
}
