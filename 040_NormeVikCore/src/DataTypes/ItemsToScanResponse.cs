/*
 * JSON reply listing what can be scanned: a UAC-denied flag, contract-name pairs and category
 * entries.
 */
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class ItemsToScanResponse : Serialization<ItemsToScanResponse>
    {
        [JsonProperty("isUacDenied")]
        public bool IsUacDenied { get; set; }

        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them at once.
        /// </summary>
        [JsonProperty("mapContractNameList")]
        public List<KeyValuePair> MapContractName { get; set; } = new List<KeyValuePair>();

        [JsonProperty("categoryList")]
        public List<CategoryInformation> CategoryInformation { get; set; } = new List<CategoryInformation>();
    }
}
