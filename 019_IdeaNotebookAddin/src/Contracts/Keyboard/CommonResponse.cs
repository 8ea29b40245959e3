using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Keyboard
{
    public class CommonResponse
    {
        [JsonProperty("ErrorCode")]
        public string ErrorCode { get; set; }
    }
}
