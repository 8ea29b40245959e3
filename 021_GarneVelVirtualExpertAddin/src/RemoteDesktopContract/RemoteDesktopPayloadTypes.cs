/*
 * JSON payload types for the remote desktop replies. Each one carries lastError and
 * lastErrorMessage, and the start and current-session replies add a pid.
 */
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.VirtualExpertAddin.RemoteDesktopContract
{
    public class GetCurrentSessionResponse : Serialization<GetCurrentSessionResponse>
    {
        [JsonProperty("lastError")]
        public int LastError { get; set; }

        [JsonProperty("lastErrorMessage")]
        public string LastErrorMessage { get; set; }

        /// <summary>
        /// The pid is a string so that "no session" or "start failed" can be sent as an empty
        /// value.
        /// </summary>
        [JsonProperty("pid")]
        public string Pid { get; set; }
    }

    public class StopSessionResponse : Serialization<StopSessionResponse>
    {
        [JsonProperty("lastError")]
        public int LastError { get; set; }

        [JsonProperty("lastErrorMessage")]
        public string LastErrorMessage { get; set; }
    }

    public class StartSessionResponse : Serialization<StartSessionResponse>
    {
        [JsonProperty("lastError")]
        public int LastError { get; set; }

        [JsonProperty("lastErrorMessage")]
        public string LastErrorMessage { get; set; }

        [JsonProperty("pid")]
        public string Pid { get; set; }
    }
}
