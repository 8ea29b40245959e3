using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Legacy request: the ids of the modules to list; null when the request omits them.
    /// </summary>
    [JsonObject]
    public class ItemsToScanRequest : Serialization<ItemsToScanRequest>, IItemsToScanRequest
    {
        [JsonProperty("modules")]
        public string[] Modules { get; set; }
    }
}
