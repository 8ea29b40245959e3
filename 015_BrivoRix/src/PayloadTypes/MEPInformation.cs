/*
 * Has the same shape as LLNetInformation, but the path is read from and written to the "Path_LBA"
 * key.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrivoRix.PayloadTypes
{
    public class MEPInformation : Serialization<MEPInformation>
    {
        [JsonProperty("Path_LBA")]
        public string Path { get; set; }

        [JsonProperty("Files")]
        public IEnumerable<string> Files { get; set; }
    }
}
