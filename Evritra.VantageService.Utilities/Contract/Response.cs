using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.Contract
{
    /// <summary>
    /// An add-in's answer: its type, JSON payload and error code with its description.
    /// </summary>
    public class Response : Serialization<Response>
    {
        public ResponseType Type { get; set; }

        public string Payload { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorDesc { get; set; }

        /// <summary>
        /// How far a running command has come, in percent, in its progress responses.
        /// </summary>
        public int Percentage { get; set; }
    }
}
