/*
 * Describes the message object that the discovery toast code fills and sends to the messaging
 * contract. When serialized with Newtonsoft, the JsonProperty attributes fix each field's JSON
 * name, so AppUserModelId travels as Aumid and PackageFamilyName as Pfn. The three JsonIgnore
 * properties are left out.
 */
using DeviceSettingsHeartbeatAddin.Services;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using static DeviceSettingsHeartbeatAddin.Toast.DiscoveryPageToastAgent;

namespace DeviceSettingsHeartbeatAddin.Toast
{
    #region GMA Defination
    internal class Message
    {
        /// <summary>
        /// Filled from a GUID string; if the id is malformed, Guid.Parse in the toast builder
        /// throws before this is set.
        /// </summary>
        [JsonProperty("Id")]
        public Guid Id { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("LastModified")]
        public string LastModified { get; set; }

        ///<summary>
        ///Revision UIM1947773
        ///This field shows the Revision.
        ///</summary>
        [JsonProperty("Revision")]
        public string Revision { get; set; }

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

        /// <summary>
        /// Kept as a string, so the builder sends the text "true" rather than a JSON boolean.
        /// </summary>
        [JsonProperty("RequestRequired")]
        public string RequestRequired { get; set; }

        [JsonProperty("MessageType")]
        public string MessageType { get; set; }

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
        /// JToken fields accept any JSON shape; the discovery toast sets both to null.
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
        /// Held only in memory alongside the message; the discovery toast code sets none of these
        /// three.
        /// </summary>
        [JsonIgnore]
        public string SessionId { get; set; }

        [JsonIgnore]
        public MessageSourceType SourceType { get; set; }

        [JsonIgnore]
        public int PriorityNumber { get; set; }
    }
    #endregion
}
