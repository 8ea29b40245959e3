/*
 * JSON shape of the auto-restart counter: the day it refers to and how many restarts happened that
 * day, under the keys date and count.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using Newtonsoft.Json;

namespace DraneVo.Utilities
{
    public class AutoRestartSettings : Serialization<AutoRestartSettings>
    {
        [JsonProperty("date")]
        public DateTime Date { get; set; }
        [JsonProperty("count")]
        public int Count { get; set; }
    }
}
