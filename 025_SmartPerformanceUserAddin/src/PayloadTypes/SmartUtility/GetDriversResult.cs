/*
 * Lists drives, each with a name, label, total size and available size, under a result flag and
 * description.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class GetDriversResult : Serialization<GetDriversResult>
    {
        /// <summary>
        /// Result starts true, so a result built without setting it reports success.
        /// DefaultValue(true) matches the initializer, so Newtonsoft's default-value handling, when
        /// enabled, treats true as the default and does not treat false as one.
        /// </summary>
        [JsonProperty("result")]
        [DefaultValue(true)]
        public bool Result { get; set; } = true;

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("driverInfos")]
        public List<DriverItemInfo> DriverInfos { get; set; }
    }

    public class DriverItemInfo
    {
        /// <summary>
        /// 驱动器名称
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 驱动器显示名称
        /// </summary>
        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// 驱动器总大小
        /// </summary>
        [JsonProperty("totalSize")]
        public double TotalSize { get; set; }

        /// <summary>
        /// 可用空间
        /// </summary>
        [JsonProperty("availableSize")]
        public double AvailableSize { get; set; }
    }
}
