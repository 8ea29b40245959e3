/*
 * JSON payload that pairs a "time" integer, read into ExistenceDuration, with a "wifi_list" array
 * of entries. Each entry is a name and score bound by JsonProperty.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RenveVel.PayloadTypes
{
    public class WifiQuality : Serialization<WifiQuality>
    {
        [JsonProperty("time")]
        public int ExistenceDuration { get; set; }

        [JsonProperty("wifi_list")]
        public List<WifiQualityItem> WifiQualityItems { get; set; }
    }

    public class WifiQualityItem
    {
        [JsonProperty("name")]
        public string Name { set; get; }

        [JsonProperty("score")]
        public int Score { set; get; }
    }
}
