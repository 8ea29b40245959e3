/*
 * JSON reply to a server mode change. It holds only whether the change succeeded, which is false
 * unless set.
 */
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace NormeVik.Core.DataTypes.ChangeServerMode
{
    [JsonObject]
    public class ChangeServerModeResponse : Serialization<ChangeServerModeResponse>
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
