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

        public string Id { get; set; }

        /// <summary>
        /// The process id of the program that sent the request; 0 where the service doesn't know it.
        /// </summary>
        public uint CallerPid { get; set; }

        /// <summary>
        /// Set when the client cancels the request; never set where the service can't cancel.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public System.Threading.WaitHandle CancelEventHandle { get; set; } = new System.Threading.ManualResetEvent(false);
    }
}
