/*
 * A stored category that adds the scan response, under the JSON name response, to
 * BaseStorableCategory.
 */
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class StorableCategory : BaseStorableCategory
    {
        [JsonProperty("response")]
        public ScanResponse Response { get; set; }
    }
}
