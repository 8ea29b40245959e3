using Evritra.VantageService.Utilities.Contract;

namespace Evritra.VantageService.Utilities.Messaging
{
    /// <summary>
    /// Sends the request over the service's RPC and returns the add-in's response.
    /// </summary>
    public class RpcClientWrapper : IRpcClientWrapper
    {
        private readonly GarneVel.RpcClient _client = new GarneVel.RpcClient(nameof(RpcClientWrapper));

        public Response SendRequest(string contract, string command, string payload)
        {
            return SendRequest(new Request { Contract = contract, Command = command, Payload = payload });
        }

        public Response SendRequest(Request request)
        {
            return Response.FromJson(_client.MakeRequest(request.ToJson()));
        }
    }
}
