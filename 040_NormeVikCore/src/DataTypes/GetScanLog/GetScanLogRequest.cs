/*
 * JSON request for one scan log, picked by a scan date given as plain text.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes.GetScanLog
{
    public class GetScanLogRequest : Serialization<GetScanLogRequest>
    {
        [JsonProperty("scanDate")]
        public string ScanDate { get; set; }
    }
}
