/*
 * Two document kinds. Their XML names equal the member names, so XML and JSON agree.
 */
using System.Xml.Serialization;

namespace TalviRio.PayloadTypes.SupportDocuments
{
    public enum RequestType
    {
        [XmlEnum(Name = "manuals")]
        manuals,
        [XmlEnum(Name = "warranty")]
        warranty
    }
}
