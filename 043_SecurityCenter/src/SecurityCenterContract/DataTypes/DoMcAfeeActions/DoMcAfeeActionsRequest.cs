/*
 * Request body for an action command, serialized as actionName and actionParam; the parameter is a
 * free-form string.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SecurityCenterContract.DataTypes.DoMcAfeeActions
{
    public sealed class DoMcAfeeActionsRequest : Serialization<DoMcAfeeActionsRequest>
    {
        [JsonProperty("actionName")]
        public string ActionName { get; set; }

        [JsonProperty("actionParam")]
        public string ActionParam { get; set; }
    }
}
