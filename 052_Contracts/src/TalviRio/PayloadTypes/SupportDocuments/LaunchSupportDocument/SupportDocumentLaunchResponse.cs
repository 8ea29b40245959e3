/*
 * Reports the outcome as a Result enum name plus a free-text description, both mapped as JSON
 * properties and XML attributes. An instance whose Result was never assigned serializes as
 * "success", because success is the enum's zero value.
 */
using TalviRio.PayloadTypes.SupportDocuments;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Xml.Serialization;

namespace TalviRio.PayloadTypes.SupportDocuments.LaunchSupportDocument
{
    public sealed class SupportDocumentLaunchResponse : Serialization<SupportDocumentLaunchResponse>
    {
        [JsonProperty(PropertyName = "result"), JsonConverter(typeof(StringEnumConverter))]
        [XmlAttribute(AttributeName = "result")]
        public Result Result;

        [JsonProperty("resultDescription")]
        [XmlAttribute(AttributeName = "resultDescription")]
        public string ResultDescription;

        public SupportDocumentLaunchResponse()
        {

        }
    }
}
