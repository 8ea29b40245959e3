/*
 * Reply to an action command: a success flag under result and optional text under message.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SecurityCenterContract.DataTypes.DoMcAfeeActions
{
    public sealed class DoMcAfeeActionsResponse : Serialization<DoMcAfeeActionsResponse>
    {
        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
