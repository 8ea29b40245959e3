/*
 * Tells whether a quiet period is in effect.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace SmartInteractAddin.PayloadTypes.Toast
{
    public class QuietPeriodResponse : Serialization<QuietPeriodResponse>
    {
        /// <summary>
        /// A bool, so a payload that lacks the key reads as false.
        /// </summary>
        [JsonProperty("isQuietPeriod")]
        public bool IsQuietPeriod { get; set; }
    }
}
