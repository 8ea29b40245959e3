/*
 * Describes one group of test results within a module, identified by its id and carrying a result
 * code, a description and its TestResultAggregator list.
 */
using NormeVik.Core.DataTypes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NormeVik.LdeApi.Mapper.Models
{
    [JsonObject]
    public sealed class GroupResultAggregator
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("resultCode")]
        public string ResultCode { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("moduleId")]
        public string ModuleId { get; set; }

        [JsonProperty("moduleName")]
        public string ModuleName { get; set; }

        /// <summary>
        /// This property is bound to the "testResultList" key, not to "testResults".
        /// </summary>
        [JsonProperty("testResultList")]
        public List<TestResultAggregator> TestResults { get; set; }
    }
}
