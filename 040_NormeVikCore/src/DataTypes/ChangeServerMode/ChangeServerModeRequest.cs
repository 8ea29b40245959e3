/*
 * JSON request to change server mode. The mode is nullable, so it stays null when
 * nextServerInitMode is missing from the input.
 */
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace NormeVik.Core.DataTypes.ChangeServerMode
{
    [JsonObject]
    public class ChangeServerModeRequest : Serialization<ChangeServerModeRequest>
    {
        [JsonProperty("nextServerInitMode")]       
        public ServerInitModeType? NextServerInitMode { get; set; }
    }
}
