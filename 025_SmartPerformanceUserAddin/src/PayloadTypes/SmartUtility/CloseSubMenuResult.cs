/*
 * Answers a close-sub-menu call with a boolean result, which stays false unless set, and a
 * free-text description.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class CloseSubMenuResult : Serialization<CloseSubMenuResult>
    {
        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }
    }
}
