using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class DeleteScheduleScanResponse : Serialization<DeleteScheduleScanResponse>
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
