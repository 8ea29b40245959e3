/*
 * JSON-marked scan summary that adds nothing to BaseScanSummary.
 */
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class ScanSummary : BaseScanSummary
    {
    }
}
