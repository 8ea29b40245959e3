/*
 * JSON shape of a messaging-service message. Most fields are strings sent as-is; the rule blocks
 * stay raw JSON, and three properties exist only at runtime.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SmartInteractAddin.PayloadTypes.Toast
{
    /// <summary>
    /// The toast code builds one of these and serializes it with ToJson as the `Popup-Message`
    /// payload.
    /// </summary>
    public class Message : Serialization<Message>
    {
        [JsonProperty("Id")]
        public Guid Id { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("LastModified")]
        public string LastModified { get; set; }

        [JsonProperty("Revision")]
        public string Revision { get; set; }

        /// <summary>
        /// Text of the form "p&lt;number&gt;". ExtensionMessage.ParseProority converts it into
        /// PriorityNumber.
        /// </summary>
        [JsonProperty("Priority")]
        public string Priority { get; set; }

        [JsonProperty("Category")]
        public string Category { get; set; }

        [JsonProperty("Association")]
        public string Association { get; set; }

        [JsonProperty("DateCreated")]
        public string DateCreated { get; set; }

        [JsonProperty("DateLastUpdated")]
        public string DateLastUpdated { get; set; }

        [JsonProperty("FormatVersion")]
        public string FormatVersion { get; set; }

        [JsonProperty("RequestRequired")]
        public string RequestRequired { get; set; }

        [JsonProperty("MessageType")]
        public string MessageType { get; set; }

        /// <summary>
        /// The JSON keys "Aumid" and "Pfn" map to these longer property names, so renaming a
        /// property does not change the wire format.
        /// </summary>
        [JsonProperty("Aumid")]
        public string AppUserModelId { get; set; }

        [JsonProperty("Pfn")]
        public string PackageFamilyName { get; set; }

        [JsonProperty("TemplateName")]
        public string TemplateName { get; set; }

        [JsonProperty("Timespan")]
        public string Timespan { get; set; }

        [JsonProperty("TemplateData")]
        public string TemplateData { get; set; }

        /// <summary>
        /// Both rule blocks are kept as untyped JToken trees, so any JSON structure passes through
        /// unchanged. Null is allowed and is used by the toast payload.
        /// </summary>
        [JsonProperty("CommonRules")]
        public JToken CommonRules { get; set; }

        [JsonProperty("SmartMessageRules")]
        public JToken SmartMessageRules { get; set; }

        [JsonProperty("DisplayStartDate")]
        public string DisplayStartDate { get; set; }

        [JsonProperty("DisplayEndDate")]
        public string DisplayEndDate { get; set; }

        [JsonProperty("AudienceTest")]
        public bool AudienceTest { get; set; }

        [JsonProperty("Initiative")]
        public string Initiative { get; set; }

        /// <summary>
        /// The three JsonIgnore properties are never read from or written to JSON. They hold
        /// per-process state only: the session, the source, and the parsed priority, which defaults
        /// to 0 until ParseProority runs.
        /// </summary>
        [JsonIgnore]
        public string SessionId { get; set; }

        [JsonIgnore]
        public MessageSourceType SourceType { get; set; }

        [JsonIgnore]
        public int PriorityNumber { get; set; }

    }
}
