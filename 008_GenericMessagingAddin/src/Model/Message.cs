using System;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GenericMessagingAddin.Model
{
    /// <summary>
    /// One message as it is delivered (CMS digest, Popup-Message payload) and shown: what to show
    /// (template), for which app, when, and the rules that decide whether it is shown.
    /// </summary>
    public class Message : Serialization<Message>
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("association")]
        public string Association { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("initiative")]
        public string Initiative { get; set; }

        [JsonProperty("messageType")]
        public string MessageType { get; set; }

        [JsonProperty("templateName")]
        public string TemplateName { get; set; }

        [JsonProperty("templateData")]
        public string TemplateData { get; set; }

        [JsonProperty("appUserModelId")]
        public string AppUserModelId { get; set; }

        [JsonProperty("packageFamilyName")]
        public string PackageFamilyName { get; set; }

        [JsonProperty("formatVersion")]
        public string FormatVersion { get; set; }

        [JsonProperty("dateCreated")]
        public string DateCreated { get; set; }

        [JsonProperty("displayStartDate")]
        public string DisplayStartDate { get; set; }

        [JsonProperty("displayEndDate")]
        public string DisplayEndDate { get; set; }

        [JsonProperty("timespan")]
        public string Timespan { get; set; }

        [JsonProperty("requestRequired")]
        public string RequestRequired { get; set; }

        [JsonProperty("audienceTest")]
        public bool AudienceTest { get; set; }

        [JsonProperty("commonRules")]
        public JToken CommonRules { get; set; }

        [JsonProperty("smartMessageRules")]
        public JToken SmartMessageRules { get; set; }

        [JsonProperty("sourceType")]
        public MessageSourceType SourceType { get; set; }

        [JsonProperty("ignoreCategoryThrottleControl")]
        public bool? IgnoreCategoryThrottleControl { get; set; }

        /// <summary>
        /// Set for each showing, so that the metrics of one showing can be joined.
        /// </summary>
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }
    }
}
