/*
 * Reports storage use per category, each as a category name and a double size, with a result flag
 * and description.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class GetPCStorageResult : Serialization<GetPCStorageResult>
    {
        /// <summary>
        /// Result defaults to true both through the initializer and through DefaultValue, so a
        /// freshly built result means success until it is set to false.
        /// </summary>
        [JsonProperty("result")]
        [DefaultValue(true)]
        public bool Result { get; set; } = true;
        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("storageInfos")]
        public List<StorageItemInfo> StorageInfos { get; set; }
    }

    public class StorageItemInfo
    {
        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("size")]
        public double Size { get; set; }
    }
}
