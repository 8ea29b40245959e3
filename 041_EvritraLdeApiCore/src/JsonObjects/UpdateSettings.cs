/*
 * Settings update that pairs a language and style with the integer IDs of the modules it applies
 * to.
 */
using Newtonsoft.Json;

namespace Evritra.LdeApi.Core.JsonObjects
{
    [JsonObject]
    public class UpdateSettings
    {
        [JsonProperty("settings")]
        public ModuleSettings Settings { get; set; }

        /// <summary>
        /// A missing "module_id_list" leaves this array null, not empty.
        /// </summary>
        [JsonProperty("module_id_list")]
        public int[] ModuleIdList { get; set; }

    }

    [JsonObject]
    public class ModuleSettings
    {
        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("style")]
        public string Style { get; set; }
    }
}
