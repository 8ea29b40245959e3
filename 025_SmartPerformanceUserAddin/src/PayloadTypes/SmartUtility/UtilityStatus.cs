/*
 * Describes the state of each utility feature: the status payload holds a list of features, and
 * each feature has a name, status, code and a context that can carry scanned info. ScannedInfo is
 * also used by the scan and analysis results. The name and code classes at the end give the three
 * features' names and short codes.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class UtilityStatus : Serialization<UtilityStatus>
    {
        [JsonProperty("featureList")]
        public List<Feature> FeatureList { get; set; }
    }

    public class Feature
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("context")]
        public FeatureContext Context { get; set; }
    }

    public class FeatureContext
    {
        [JsonProperty("scannedInfo")]
        public ScannedInfo ScannedInfo { get; set; }
    }

    public class ScannedInfo
    {
        [JsonProperty("folderType")]
        public string FolderType { get; set; }

        /// <summary>
        /// 目录路径
        /// </summary>
        [JsonProperty("folders")]
        public List<FolderInfo> Folders { get; set; }

        [JsonProperty("categories")]
        public List<string> Categories { get; set; } = default;

        [JsonProperty("size")]
        public int Size { get; set; } = 0;
    }

    public class FolderInfo
    {
        /// <summary>
        /// The property is Name but its JSON key is "id", so the serialized object has id and
        /// label, not name.
        /// </summary>
        [JsonProperty("id")]
        public string Name { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }
    }

    public class FeatureNames
    {
        /// <summary>
        /// Static readonly strings rather than const, so they are read at run time and cannot serve
        /// as constant switch case labels or attribute arguments.
        /// </summary>
        public static readonly string DiskAnalyzer = "DiskAnalyzer";
        public static readonly string DuplicateFileFinder = "DuplicateFileFinder";
        public static readonly string LargeFileFinder = "LargeFileFinder";
    }

    public class FeatureCodes
    {
        public static readonly string DiskAnalyzer = "DSAZ";
        public static readonly string DuplicateFileFinder = "DUFF";
        public static readonly string LargeFileFinder = "BGFF";
    }
}
