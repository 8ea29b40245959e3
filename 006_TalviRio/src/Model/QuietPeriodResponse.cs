/*
 * Carries one quiet-period flag, serialized as JSON under the key isQuietPeriod, using the
 * inherited generic serialization helpers.
 */
using System.ComponentModel.Composition;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using UsageReminder;


namespace TalviRio.Model
{
    public class QuietPeriodResponse : SerializeUtil.Serialization<QuietPeriodResponse>
    {
        [JsonProperty("isQuietPeriod")]
        public bool IsQuietPeriod { get; set; }
    }
}
