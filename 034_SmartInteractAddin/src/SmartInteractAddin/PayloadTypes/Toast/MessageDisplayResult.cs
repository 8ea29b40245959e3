/*
 * Result of showing a message, returned in the messaging response payload.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartInteractAddin.PayloadTypes.Toast
{
    public class MessageDisplayResult : Serialization<MessageDisplayResult>
    {
        /// <summary>
        /// Compared against "Displayed", "DisplayedAndDismissed" and "DisplayedAndClicked" by the
        /// privacy-alert toast's metrics code.
        /// </summary>
        [JsonProperty("CompletionReason")]
        public string CompletionReason { get; set; }

        [JsonProperty("ResultArguments")]
        public string ResultArguments { get; set; }
    }
}
