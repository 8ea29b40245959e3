using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class CreateScheduleScanResponse : Serialization<CreateScheduleScanResponse>
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
