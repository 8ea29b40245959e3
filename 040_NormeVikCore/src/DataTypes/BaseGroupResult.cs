using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Result of one executed group, exchanged as JSON with camelCase names.
    /// </summary>
    [JsonObject]
    public class BaseGroupResult : Serialization<BaseGroupResult>
    {
        /// <summary>
        /// Package Id of the group
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Result code of the executed group
        /// </summary>
        [JsonProperty("resultCode")]
        public string ResultCode { get; set; }

        /// <summary>
        /// Result description of the executed group
        /// </summary>
        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        /// <summary>
        /// Name of the module the group belongs to, so results from different modules can be told
        /// apart.
        /// </summary>
        [JsonProperty("moduleName")]
        public string ModuleName { get; set; }
    }
}
