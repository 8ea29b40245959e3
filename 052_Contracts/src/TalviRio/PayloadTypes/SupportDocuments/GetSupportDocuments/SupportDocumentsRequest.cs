/*
 * Requests the support document list as public fields. In JSON, StringEnumConverter writes
 * requestType as its member name, so RequestType.warranty becomes "warranty". In XML it uses the
 * XmlEnum names, and uiLang carries the UI language string.
 */
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Xml.Serialization;

namespace TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments
{
    public sealed class SupportDocumentsRequest : Serialization<SupportDocumentsRequest>
    {
        [JsonProperty(PropertyName = "requestType"), JsonConverter(typeof(StringEnumConverter))]
        [XmlAttribute(AttributeName = "requestType")]
        public RequestType RequestType;

        [JsonProperty("uiLang")]
        [XmlAttribute(AttributeName = "uiLang")]
        public string UiLanguage;

        public SupportDocumentsRequest()
        {

        }
    }
}
