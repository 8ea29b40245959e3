/*
 * Version three of the request for items to scan. It carries a test group, the modules to scan and
 * a language code. It serializes itself to JSON and is exposed through IItemsToScanRequest.
 */
using System.Collections.Generic;
using NormeVik.Core.JsonObjects;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes.GetItemsToScan
{
    [JsonObject]
    public class ItemsToScanRequestV3 : Serialization<ItemsToScanRequestV3>, IItemsToScanRequest
    {
        [JsonProperty("testGroup")]
        public TestType TestGroup { get; set; }

        [JsonProperty("modules")]
        public ICollection<ModuleItemsToScan> Modules { get; set; }

        [JsonProperty("lang")]
        public string Language { get; set; }
    }
}
