/*
 * Returns the support document list. It holds the result as its enum name (success, fail or
 * warning), a free-text description, the document groups and an online user guide string. Groups
 * are read and written under the JSON key "groutList" exactly as spelled, and no XML attributes
 * are declared here.
 */
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments
{
	public sealed class SupportDocumentsResponse : Serialization<SupportDocumentsResponse>
    {
        [JsonProperty(PropertyName = "result"), JsonConverter(typeof(StringEnumConverter))]
        public Result Result;

        [JsonProperty("resultDescription")]
        public string ResultDescription;

        /// <summary>
        /// Producers and consumers must use the key "groutList"; a payload that uses any other key
        /// leaves this field null.
        /// </summary>
        [JsonProperty("groutList")]
        public List<Group> GroupList;

        [JsonProperty("onlineUserGuide")]
        public string OnlineUserGuide;

        public SupportDocumentsResponse()
        {

        }
    }
}
