using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// One module of a scan log: its information and its response with the test details.
    /// </summary>
    [JsonObject]
    public class ScanLogStorableCategory : BaseStorableCategory
    {
        [JsonProperty("response")]
        public ScanLogResponse Response { get; set; }
    }
}
