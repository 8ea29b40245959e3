using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.Contract
{
    /// <summary>
    /// One request to an add-in: the contract, the command and its JSON payload.
    /// </summary>
    public class Request : Serialization<Request>
    {
        public string Contract { get; set; }

        public string Command { get; set; }

        public string Payload { get; set; }

        /// <summary>
        /// The client that sent the request, where the service knows it.
        /// </summary>
        public string ClientId { get; set; }
    }
}
