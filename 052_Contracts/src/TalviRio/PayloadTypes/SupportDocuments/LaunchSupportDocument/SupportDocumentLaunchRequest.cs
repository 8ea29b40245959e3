/*
 * Names one support document. requestType goes out as its enum name in JSON and as its XmlEnum
 * name in XML, and launchFile is a string under the same key that File.LaunchFile uses in the
 * document list. Both are public fields mapped as JSON properties and XML attributes.
 */
using TalviRio.PayloadTypes.SupportDocuments;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Xml.Serialization;

namespace TalviRio.PayloadTypes.SupportDocuments.LaunchSupportDocument
{
    public sealed class SupportDocumentLaunchRequest : Serialization<SupportDocumentLaunchRequest>
    {
        [JsonProperty(PropertyName = "requestType"), JsonConverter(typeof(StringEnumConverter))]
        [XmlAttribute(AttributeName = "requestType")]
        public RequestType RequestType;

        [JsonProperty("launchFile")]
        [XmlAttribute(AttributeName = "launchFile")]
        public string LaunchFile;

        public SupportDocumentLaunchRequest()
        {

        }
    }
}
