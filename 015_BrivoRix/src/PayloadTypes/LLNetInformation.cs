/*
 * Pairs a folder path under the JSON key "Path_LLNet" with a list of file names under "Files";
 * MEPInformation has the same shape.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrivoRix.PayloadTypes
{
    public class LLNetInformation : Serialization<LLNetInformation>
    {
        [JsonProperty("Path_LLNet")]
        public string Path { get; set; }

        [JsonProperty("Files")]
        public IEnumerable<string> Files { get; set; }
    }
}
