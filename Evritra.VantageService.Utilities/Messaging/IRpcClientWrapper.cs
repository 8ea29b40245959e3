using Evritra.VantageService.Utilities.Contract;

namespace Evritra.VantageService.Utilities.Messaging
{
    /// <summary>
    /// Sends a request to another add-in through the service.
    /// </summary>
    public interface IRpcClientWrapper
    {
        Response SendRequest(string contract, string command, string payload);

        Response SendRequest(Request request);
    }
}
