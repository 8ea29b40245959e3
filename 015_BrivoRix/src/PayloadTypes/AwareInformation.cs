/*
 * Describes a resource location in JSON: a path and a hash under fixed key names, a StartToUse
 * number, and a nested package that holds a folder path plus a list of file names.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrivoRix.PayloadTypes
{
    public class AwareInformation : Serialization<AwareInformation>
    {
        [JsonProperty("Path_AwareResourceDll_AMO")]
        public string ResourcePath { get; set; }

        [JsonProperty("HASH_AwareResourceDll_AMO")]
        public string ResourceHash { get; set; }

        [JsonProperty("StartToUse")]
        public int StartToUse { get; set; }

        [JsonProperty("AwarePackage")]
        public Aware AwarePackage { get; set; }
    }

    /// <summary>
    /// Unlike AwareInformation it has no Serialization base; in this file it appears only as the
    /// AwarePackage value.
    /// </summary>
    public class Aware
    {
        [JsonProperty("Path")]
        public string Path { get; set; }

        [JsonProperty("Files")]
        public IEnumerable<string> Files { get; set; }
    }
}
