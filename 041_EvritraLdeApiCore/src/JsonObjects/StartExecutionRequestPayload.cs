/*
 * Payload for starting an execution: the modules to run, plus two flags that deserialize as false
 * when absent from the JSON.
 */
using Evritra.LdeApi.Core.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.JsonObjects
{
    [JsonObject]
    public class StartExecutionRequestPayload
    {
        [JsonProperty("modules")]
        public List<Module> Modules { get; set; }

        [JsonProperty("is_tool_execution")]
        public bool isToolExecution { get; set; }

        [JsonProperty("is_parallel_mode")]
        public bool isParallelMode { get; set; }

    }
}
