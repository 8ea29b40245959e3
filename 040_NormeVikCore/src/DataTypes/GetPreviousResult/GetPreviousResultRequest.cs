/*
 * JSON request for earlier scan results, where numberOfLogs gives how many to return. It defaults
 * to 0.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes.GetPreviousResult
{
    public class GetPreviousResultRequest : Serialization<GetPreviousResultRequest>
    {
        [JsonProperty("numberOfLogs")]
        public int NumberOfLogs { get; set; }
    }
}
