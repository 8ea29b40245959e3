/*
 * Answers a file-type query with a success flag, a description and a list of file types, each
 * paired with its size as a double, all under camel-case JSON keys.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class GetFileTypeInfosResult : Serialization<GetFileTypeInfosResult>
    {
        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("fileTypeInfos")]
        public List<FileTypeInfo> FileTypeInfos { get; set; }
    }

    public class FileTypeInfo
    {
        [JsonProperty("fileType")]
        public string FileType { get; set; }

        [JsonProperty("size")]
        public double Size { get; set; }
    }
}
