/*
 * Wraps a list of AppInfo under the JSON key "appList"; the list starts empty rather than null.
 */
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.ContractHandlers.Shield
{
    public class AppList : Serialization<AppList>
    {
        [JsonProperty("appList", NullValueHandling = NullValueHandling.Ignore)]
        public List<AppInfo> AppInfos = new List<AppInfo>();
    }
}
