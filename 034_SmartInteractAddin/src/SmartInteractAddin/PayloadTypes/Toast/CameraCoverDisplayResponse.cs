/*
 * Wire shape for a display counter together with the time it was last shown as a string.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace SmartInteractAddin.PayloadTypes.Toast
{
    public class CameraCoverDisplayResponse : Serialization<CameraCoverDisplayResponse>
    {
        /// <summary>
        /// An int, so a payload without `displayTimes` reads as 0. The time string is kept
        /// unparsed.
        /// </summary>
        [JsonProperty("displayTimes")]
        public int DisplayTimes { get; set; }

        [JsonProperty("lastDisplayTime")]
        public string LastDisplayTime { get; set; }
    }
}
